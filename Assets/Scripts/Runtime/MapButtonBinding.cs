/*
 * Wraps one instantiated level button and looks up its parts once: the first UILabel in its
 * hierarchy, plus the star and lock objects among its direct children, matched by exact name.
 */
namespace Assets.Scripts.Runtime
{
    using UnityEngine;

    public class MapButtonBinding
    {
        public readonly GameObject GameObject;
        public readonly UILabel Label;
        public readonly GameObject Star1;
        public readonly GameObject Star2;
        public readonly GameObject Star3;
        public readonly GameObject SpriteLock;

        public MapButtonBinding(GameObject gameObject)
        {
            GameObject = gameObject;
            Label = gameObject.GetComponentInChildren<UILabel>();

            // Only direct children are searched; a part whose name is not found stays null.
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Transform child = gameObject.transform.GetChild(i);
                string name = child.name;
                if (name == "Star 1")
                {
                    Star1 = child.gameObject;
                }
                else if (name == "Star 2")
                {
                    Star2 = child.gameObject;
                }
                else if (name == "Star 3")
                {
                    Star3 = child.gameObject;
                }
                else if (name == "Lock")
                {
                    SpriteLock = child.gameObject;
                }
            }
        }
    }
}
