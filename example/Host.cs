/*
 * Drives the game through Engine, one frame of FrameTime at a time; each command runs frames and
 * returns text to print. Touches are aimed at board cells by mapping a cell's PlayField position
 * to screen space. Clicks send OnClick to the first active object found by name under the main
 * scene. Show lists each active UI panel's visible children, then draws the board as an 8 by 8
 * text grid read back from the play field's sprites.
 */
using System;
using System.Globalization;
using System.Text;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using Assets.Scripts.Runtime;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The engine host's part: runs the frames, turns commands into touches, clicks and keys, and
    /// prints what the screen shows.
    /// </summary>
    public static class Host
    {
        public const float FrameTime = 1f / 30f;

        public static void Frames(float seconds)
        {
            // For example, 0.5 seconds gives 15 frames. Anything that rounds to zero still runs
            // one frame.
            var frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            // Stops early once the application quits, so no frames run after Quit.
            for (var i = 0; i < frames && !Application.isQuitting; i++)
            {
                Engine.RunFrame(FrameTime);
            }
        }

        /// <summary>
        /// Runs one command and gives what it prints.
        /// </summary>
        public static string Run(string line)
        {
            // Splits into at most two parts, so everything after the command word stays one
            // argument.
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "show":
                    // One frame runs first, so the last input has taken effect before the screen
                    // is read.
                    Frames(FrameTime);
                    return Show();
                case "click":
                    return Click(Find(Scene.Main, argument), argument);
                case "level":
                    // Level buttons are found by their label text, not by object name.
                    return Click(FindLevel(argument), "level " + argument);
                case "tap":
                    // Down and up on the same cell, each on its own frame. TouchInputState selects
                    // the gem and then keeps the selection.
                    var cell = Cell(argument.Split(' '));
                    Touch(cell, TouchPhase.Began);
                    Touch(cell, TouchPhase.Ended);
                    return "";
                case "drag":
                    var args = argument.Split(' ');
                    var from = Cell(args);
                    // "up" lowers the row number because board rows grow downwards. With no
                    // direction given, the empty name makes Direction throw.
                    var to = from + Direction(args.Length > 2 ? args[2] : "");
                    Touch(from, TouchPhase.Began);
                    // The move lands on the neighbour's centre, a full cell away, so it passes the
                    // half-cell swap threshold in one frame.
                    Touch(to, TouchPhase.Moved);
                    Touch(to, TouchPhase.Ended);
                    return "";
                case "key":
                    // Key names are matched without regard to case.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true));
                    Frames(FrameTime);
                    return "";
                case "wait":
                    // Parsed with the invariant culture, so "0.5" reads the same on any system.
                    Frames(float.Parse(argument, CultureInfo.InvariantCulture));
                    return "";
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    Frames(FrameTime);
                    // Any unknown word runs a frame and returns the command list.
                    return "Commands: show, click NAME, level N, tap X Y, drag X Y left|right|up|down, key NAME, wait S, quit\n";
            }
        }

        private static string Click(GameObject target, string name)
        {
            // A missing target still advances one frame, like a successful click.
            if (target == null)
            {
                Frames(FrameTime);
                return "Nothing active is called " + name + "\n";
            }
            target.SendMessage("OnClick");
            Frames(FrameTime);
            return "";
        }

        private static Vector2 Cell(string[] args)
        {
            return new Vector2(int.Parse(args[0]), int.Parse(args[1]));
        }

        private static Vector2 Direction(string name)
        {
            switch (name)
            {
                case "left": return new Vector2(-1f, 0f);
                case "right": return new Vector2(1f, 0f);
                case "up": return new Vector2(0f, -1f);
                case "down": return new Vector2(0f, 1f);
            }
            throw new ArgumentException("drag direction is left, right, up or down");
        }

        /// <summary>
        /// One frame with the first finger on the centre of a board cell.
        /// </summary>
        private static void Touch(Vector2 cell, TouchPhase phase)
        {
            var model = MainModel.Instance;
            // Cell centre to world through the PlayField, then to screen pixels through the main
            // camera, the reverse of the path TouchInputState uses.
            var world = model.PlayField.transform.TransformPoint(GridModel.WorldPos((int)cell.x, (int)cell.y));
            Engine.SetTouches(new Touch(0, model.MainCamera.WorldToScreenPoint(world), phase));
            Frames(FrameTime);
        }

        /// <summary>
        /// A depth-first search that skips inactive branches and returns the first match in child
        /// order.
        /// </summary>
        private static GameObject Find(GameObject root, string name)
        {
            if (!root.activeInHierarchy)
            {
                return null;
            }
            if (root.name == name)
            {
                return root;
            }
            foreach (Transform child in root.transform)
            {
                var found = Find(child.gameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindLevel(string number)
        {
            var buttons = MainModel.Instance.Menu.MapMenu.Buttons;
            if (buttons == null)
            {
                return null;
            }
            foreach (var button in buttons)
            {
                // The number must equal the label text exactly, and only buttons active in the
                // hierarchy count.
                if (button.GameObject.activeInHierarchy && button.Label.text == number)
                {
                    return button.GameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// The active panels with what they show, then the board while it is shown.
        /// </summary>
        public static string Show()
        {
            var text = new StringBuilder();
            var model = MainModel.Instance;
            // Only the UI root's direct children are treated as panels.
            foreach (Transform panel in Scene.Ui.transform)
            {
                if (!panel.gameObject.activeInHierarchy)
                {
                    continue;
                }
                text.Append(panel.name).Append(':');
                foreach (Transform child in panel)
                {
                    Describe(child, text);
                }
                text.Append('\n');
            }
            if (model.PlayField.activeInHierarchy)
            {
                Board(text);
            }
            return text.ToString();
        }

        private static void Describe(Transform item, StringBuilder text)
        {
            var go = item.gameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            var label = go.GetComponent<UILabel>();
            var sprite = go.GetComponent<UISprite>();
            var bar = go.GetComponent<UIProgressBar>();
            var marks = new StringBuilder();
            foreach (Transform child in item)
            {
                // Active children other than "Foreground" are listed in parentheses after the
                // item, for example " (Lock, Star)".
                if (child.gameObject.activeSelf && child.name != "Foreground")
                {
                    marks.Append(marks.Length == 0 ? " (" : ", ").Append(child.name);
                }
            }
            if (marks.Length > 0)
            {
                marks.Append(')');
            }
            // Level buttons print their label and marks in brackets and nothing else.
            if (go.GetComponent<UIDragScrollView>() != null)
            {
                text.Append(" [level ").Append(label.text).Append(marks).Append(']');
                return;
            }
            // A scroll view's children are printed on a line of their own.
            if (go.GetComponent<UIScrollView>() != null)
            {
                text.Append("\n ");
                foreach (Transform child in item)
                {
                    Describe(child, text);
                }
                text.Append('\n');
                return;
            }
            text.Append(' ').Append(go.name);
            if (label != null && label.text.Length > 0)
            {
                text.Append(" \"").Append(label.text).Append('"');
            }
            if (sprite != null && sprite.spriteName.Length > 0)
            {
                text.Append(" [").Append(sprite.spriteName).Append(']');
            }
            // A sprite with alpha below 1 is reported as dim.
            if (sprite != null && sprite.color.a < 1f)
            {
                text.Append(" (dim)");
            }
            if (bar != null)
            {
                // The bar value is shown as a percentage; 0.456, for example, prints 46%.
                text.Append(' ').Append(Math.Round(bar.value * 100)).Append('%');
            }
            text.Append(marks).Append(';');
        }

        /// <summary>
        /// Each cell: its gem's group or '.', its effect letter, then its props.
        /// </summary>
        private static void Board(StringBuilder text)
        {
            var cells = new string[64];
            var effects = new string[64];
            var props = new string[64];
            var selection = "";
            var hint = "";
            foreach (var sprite in MainModel.Instance.PlayField.GetComponentsInChildren<tk2dSprite>())
            {
                // A sprite sitting directly under PlayField is placed by its own position; any
                // other sprite is placed by its parent's.
                var view = sprite.transform.parent.name == "PlayField" ? sprite.transform : sprite.transform.parent;
                var point = GridModel.GridPos(view.localPosition);
                var name = sprite.spriteName ?? "";
                if (!point.IsValid || name.Length == 0)
                {
                    continue;
                }
                // The board is read as a fixed 8 by 8 grid, row by row.
                var index = point.Y * 8 + point.X;
                if (name.StartsWith("Gem "))
                {
                    cells[index] = name.Substring(4);
                }
                else if (name.StartsWith("Effect "))
                {
                    effects[index] = EffectLetter(name.Substring(7));
                }
                else if (name == "Selection")
                {
                    // Only the last Selection or Hint sprite found is reported.
                    selection = " selected " + point.X + " " + point.Y;
                }
                else if (name == "Hint")
                {
                    hint = " hint " + point.X + " " + point.Y;
                }
                else if (name != "Slot")
                {
                    // Other props add their first letter to the cell and Spider adds P, so several
                    // props in one cell stack up.
                    props[index] += name == "Spider" ? "P" : name.Substring(0, 1);
                }
            }
            text.Append("Board:").Append(selection).Append(hint).Append("\n   ");
            for (var x = 0; x < 8; x++)
            {
                text.Append(x).Append("    ");
            }
            for (var y = 0; y < 8; y++)
            {
                text.Append('\n').Append(y).Append("  ");
                for (var x = 0; x < 8; x++)
                {
                    // Gem group, then effect letter or a space, then props. Group A with a
                    // horizontal effect and a spider prints "AhP"; an empty cell prints ". ".
                    // PadRight only adds spaces, so longer strings run into the next column.
                    var cell = (cells[y * 8 + x] ?? ".") + (effects[y * 8 + x] ?? " ") + (props[y * 8 + x] ?? "");
                    text.Append(cell.PadRight(5));
                }
            }
            text.Append('\n');
        }

        private static string EffectLetter(string effect)
        {
            switch (effect)
            {
                case "NineCells": return "n";
                case "Horizontal": return "h";
                case "Vertical": return "v";
                case "BothLines": return "x";
                // Any effect name not listed shows as "*".
                default: return "*";
            }
        }
    }
}
