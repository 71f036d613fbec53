/*
 * Groups the four menu bindings on one component so that a single HideAll call hides all four
 * menus.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class MenuBinding : MonoBehaviour
    {
        public MainMenuBinding MainMenu;
        public GameMenuBinding GameMenu;
        public MapMenuBinding MapMenu;
        public TutorialMenuBinding TutorialMenu;

        public void HideAll()
        {
            MainMenu.HideAll();
            GameMenu.HideAll();
            MapMenu.HideAll();
            TutorialMenu.HideAll();
        }
    }
}
