/*
 * Plain data holder for a ship's layout and stats, with no logic of its own. Here w and h default
 * to 1 and mData to an empty list, while the other members keep their type defaults.
 */
using System.Collections.Generic;

namespace Data {
    public class ShipGridData {
        public string name;
        public int w = 1;
        public int h = 1;
        public ModuleTypes[] g;
        public string sname;
        public int ssc;
        public float ms;
        public float ts;
        public int cst;
        public int lr;
        public int rt;
        public int t;
        public List<ModData> mData = new List<ModData>();
        public int mir;
        public int mxr;
        public int xp;
        public int rm;
        public int rc;
        public int hc;
        public int hrm;
        public int rrc;
        public float hrc;
        public float rpc;
        public int d;
        public int sa;
        public int sd;
        public int ffae;
    }
}
