/*
 * Holds the chapter and level selection panels and builds their lookups on demand.
 * InitializeChapters finds each chapter button's Completed and Lock children, and
 * InitializeButtons instantiates the level buttons into the scroll view. Both return at once on
 * later calls, so repeating them does no extra work.
 */
using System;
using UnityEngine;
using Assets.Scripts.Model;

namespace Assets.Scripts.Runtime
{
    [Serializable]
    public class MapMenuBinding
    {
        public GameObject PanelChapter;
        public GameObject[] ButtonSelectChapter;
        [NonSerialized, HideInInspector] public GameObject[] ChapterCompleted;
        [NonSerialized, HideInInspector] public GameObject[] ChapterLocked;
        public GameObject ButtonChapterPlay;
        public GameObject ButtonChapterBack;
        
        public GameObject PanelLevel;
        public UIScrollView ScrollView;
        public UICenterOnChild CenterOnChild;
        [NonSerialized, HideInInspector] public MapButtonBinding[] Buttons;
        public GameObject ButtonLevelPlay;
        public GameObject ButtonLevelBack;
        public GameObject ButtonLevelPrefab;
        public float ButtonLevelTop;
        public Vector2 ButtonLevelOffset;

        public void HideAll()
        {
            PanelChapter.SetActive(false);
            PanelLevel.SetActive(false);
        }

        public void InitializeChapters()
        {
            // ChapterCompleted serves as the done-once flag; both arrays run parallel to
            // ButtonSelectChapter, and an entry stays null if that button lacks the child.
            if (ChapterCompleted != null) return;
            ChapterLocked = new GameObject[ButtonSelectChapter.Length];
            ChapterCompleted = new GameObject[ButtonSelectChapter.Length];
            for (int i = 0; i < ChapterCompleted.Length; i++)
            {
                Transform button = ButtonSelectChapter[i].transform;
                for (int j = 0; j < button.childCount; j++)
                {
                    Transform child = button.GetChild(j);
                    if (child.name == "Completed")
                    {
                        ChapterCompleted[i] = child.gameObject;
                        continue;
                    }

                    if (child.name == "Lock")
                    {
                        ChapterLocked[i] = child.gameObject;
                    }
                }
            }
        }

        public void InitializeButtons()
        {
            if (Buttons != null) return;
            Buttons = new MapButtonBinding[Constants.LevelsPerChapter];

            // Buttons are laid out in rows: column i sits at (i - 1) * ButtonLevelOffset.x, giving
            // -x, 0 and +x, and each row is ButtonLevelOffset.y lower; with ButtonLevelTop 100 and
            // a y offset of 80 the rows sit at 100, 20 and -60.
            float top = ButtonLevelTop;
            int index = 0;
            while (index < Buttons.Length)
            {
                for (int i = 0; i < 3 && index + i < Buttons.Length + 1; i++)
                {
                    GameObject newButton = (GameObject) GameObject.Instantiate(ButtonLevelPrefab);
                    newButton.transform.parent = ScrollView.transform;
                    // Assigning parent this way keeps world scale, so the local scale is reset to
                    // one under the scroll view.
                    newButton.transform.localScale = Vector3.one;
                    newButton.transform.localPosition = new Vector3((i - 1)*ButtonLevelOffset.x, top);

                    UIDragScrollView dragScrollView = newButton.GetComponentInChildren<UIDragScrollView>();
                    // Points the button's drag handler at this scroll view so that dragging on a
                    // button scrolls the list.
                    dragScrollView.scrollView = ScrollView;

                    Buttons[index++] = new MapButtonBinding(newButton);
                }
                top -= ButtonLevelOffset.y;
            }
        }
    }
}
