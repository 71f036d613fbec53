using System;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Inspector bindings for the tutorial panel.
    /// </summary>
    [Serializable]
    public class TutorialMenuBinding
    {
        public GameObject PanelTutorial;
        public UILabel LabelTutorial;

        public void HideAll()
        {
            PanelTutorial.SetActive(false);
        }
    }
}
