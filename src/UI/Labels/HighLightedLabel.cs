/*
 * Shows one string on two Text components, a main label and a highlight layer, which SetText keeps
 * identical.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Labels
{
    public class HighLightedLabel : MonoBehaviour
    {
        [SerializeField] Text _main;
        [SerializeField] Text _highlight;

        public void SetText(string text)
        {
            _main.text = text;
            _highlight.text = text;
        }
    }
}
