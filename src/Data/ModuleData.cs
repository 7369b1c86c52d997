/*
 * Plain data holder for one module's name and numeric stats, with no logic of its own. It carries
 * no attributes, so a default Newtonsoft.Json conversion maps each JSON key to the member of the
 * same name; the short names are then the key names, and renaming one changes the format.
 */
using Newtonsoft.Json;

namespace Data {
    public class ModuleData {
        public string name;
        public int rl;
        public int i;
        public int t;
        public int c;
        public int w;
        public int h;
        public int a;
        public float r;
        public float pu;
        public float pg;
        public float m;
        public float ep;
        public float ts;
        public float hlt;
        public float er;
        public float ed;
        public int cst;
        public int hcst;
        public float dmg;
        public float ats;
        public float fc;
        public float ss;
        public float rng;
        public float ip;
        public float imf;
        public float rp;
        public float rf;
        public float msd;
        public float mer;
        public int mc;
        public float mef;
        public float mlf;
        public float mspd;
        public float macc;
        public float mfj;
        public float sr;
        public float sa;
        public float smr;
        public float srs;
        public float ddo;
        public float dur;
        public float cd;
        public float mvmb;
        public float tb;
        public float dc;
        public float pdr;
        public float pdmsc;
        public float pdmnc;
        public float pdtc;
        public float pdd;

        public VisibilityType Visible { get; set; }
        public string Modification { get; set; }
        public string ModDescription { get; set; }
    }
}
