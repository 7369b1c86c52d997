/*
 * Writes a module's modification text into its label and hides the whole label object when that
 * text is null or empty.
 */
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Labels
{
    public class ModuleModificationLabel : MonoBehaviour
    {
        [SerializeField]
        private Text _modificationName;

        public Module Module { get; private set; }

        public void SetModule(Module module)
        {
            Module = module;
            _modificationName.text = Module.Modification;

            gameObject.SetActive(!string.IsNullOrEmpty(module.Modification));
        }
    }
}
