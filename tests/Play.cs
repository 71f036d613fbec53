using System;
using System.IO;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using Assets.Scripts.Runtime;
using Example;
using GameModel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game on the start's scene with its own save folder, and builds boards of a level
    /// from rows of cells: a group digit (0 for none), then an effect letter (n, h, v, x, *) or
    /// prop letters (B, L, S, P, H).
    /// </summary>
    public static class Play
    {
        /// <summary>
        /// No line and no move: group 1 + (x + 2y) % 6.
        /// </summary>
        public static readonly string[] NoMoves =
        {
            "1 2 3 4 5 6 1 2", "3 4 5 6 1 2 3 4", "5 6 1 2 3 4 5 6", "1 2 3 4 5 6 1 2",
            "3 4 5 6 1 2 3 4", "5 6 1 2 3 4 5 6", "1 2 3 4 5 6 1 2", "3 4 5 6 1 2 3 4"
        };

        public static string DataDir { get; private set; }

        /// <summary>
        /// Builds the scene and runs it to the main menu; a null folder starts a new save.
        /// </summary>
        public static void Start(string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataDir;
            UnityEngine.Random.seed = 1;
            Persistence.Load();
            Scene.Build(false);
            for (var i = 0; i < 300 && !MainModel.Instance.Menu.MainMenu.Panel.activeSelf; i++)
            {
                Engine.RunFrame(Host.FrameTime);
            }
            Assert.True(MainModel.Instance.Menu.MainMenu.Panel.activeSelf);
        }

        public static SerializedCell[] Cells(string[] rows)
        {
            var cells = new SerializedCell[64];
            for (var y = 0; y < 8; y++)
            {
                var tokens = rows[y].Split(' ');
                for (var x = 0; x < 8; x++)
                {
                    var token = tokens[x];
                    cells[y * 8 + x].GroupId = token[0] - '0';
                    foreach (var c in token.Substring(1))
                    {
                        switch (c)
                        {
                            case 'n': cells[y * 8 + x].EffectType = EffectType.NineCells; break;
                            case 'h': cells[y * 8 + x].EffectType = EffectType.Horizontal; break;
                            case 'v': cells[y * 8 + x].EffectType = EffectType.Vertical; break;
                            case 'x': cells[y * 8 + x].EffectType = EffectType.BothLines; break;
                            case '*': cells[y * 8 + x].EffectType = EffectType.HyperColor; break;
                            case 'B': cells[y * 8 + x].PropType |= PropType.Block; break;
                            case 'L': cells[y * 8 + x].PropType |= PropType.Lock; break;
                            case 'S': cells[y * 8 + x].PropType |= PropType.Skull; break;
                            case 'P': cells[y * 8 + x].PropType |= PropType.Spider; break;
                            case 'H': cells[y * 8 + x].PropType |= PropType.Hole; break;
                        }
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// The no-move board with one move kept at the bottom (5,6 down) and some cells replaced,
        /// as "x,y=token".
        /// </summary>
        public static string[] With(params string[] changes)
        {
            var rows = (string[])NoMoves.Clone();
            rows[7] = "3 4 5 6 6 2 3 4";
            foreach (var change in changes)
            {
                var parts = change.Split('=');
                var xy = parts[0].Split(',');
                int x = int.Parse(xy[0]), y = int.Parse(xy[1]);
                var tokens = rows[y].Split(' ');
                tokens[x] = parts[1];
                rows[y] = string.Join(" ", tokens);
            }
            return rows;
        }

        /// <summary>
        /// A context for a level whose current game holds the given board, restored and settled.
        /// </summary>
        public static GameContext Board(string[] rows, int levelIndex = 10)
        {
            var level = MainModel.Instance.Map.Levels[levelIndex];
            var context = new GameContext(GameStyle.Gems, level, levelIndex);
            context.Player.CurrentGame = context.Player.NewGame(level.LevelId, level.SwapLimit, 0f);
            context.Player.CurrentGame.Cells = Cells(rows);
            context.RestoreGameField();
            Settle(context);
            return context;
        }

        /// <summary>
        /// Runs frames of the engine and the context until the context has nothing to do, or until
        /// the condition holds.
        /// </summary>
        public static void Settle(GameContext context, Func<bool> until = null, float seconds = 20f)
        {
            for (var time = 0f; time < seconds; time += Host.FrameTime)
            {
                Engine.RunFrame(Host.FrameTime);
                context.Update(Host.FrameTime, Time.time);
                if (until != null ? until() : context.Grid.IsReady && !context.ActionsInProgress)
                {
                    return;
                }
            }
            Assert.Fail("the board did not settle");
        }

        public static void Swap(GameContext context, int x1, int y1, int x2, int y2)
        {
            ItemSwapState.BeginSwap(context.Grid[x1, y1], context.Grid[x2, y2]);
        }

        /// <summary>
        /// Starts a level through the level map, with the save folder's progress.
        /// </summary>
        public static void OpenLevel(int levelNumber)
        {
            Run("click ButtonPlay");
            Run("click ButtonSelectChapter " + ((levelNumber - 1) / 40 + 1));
            Run("level " + levelNumber);
            Host.Frames(2f);
        }

        /// <summary>
        /// Stores a game of the level with the given board as its save, and opens the level map
        /// up to it.
        /// </summary>
        public static void Save(int levelNumber, string[] rows, int swapLimit = 0)
        {
            var player = Persistence.Database.Player;
            var level = MainModel.Instance.Map.Levels[levelNumber - 1];
            var game = player.NewGame(level.LevelId, swapLimit > 0 ? swapLimit : level.SwapLimit, 0f);
            game.Cells = Cells(rows);
            player.SavedGames[level.LevelId] = game;
            player.LevelUnlocked = Math.Max(player.LevelUnlocked, levelNumber - 1);
        }

        /// <summary>
        /// What the game prints to standard output while the action runs.
        /// </summary>
        public static string Output(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        public static string Run(string command)
        {
            var output = Host.Run(command);
            Assert.DoesNotContain("Nothing active", output);
            return output;
        }

        public static string Show()
        {
            return Host.Run("show");
        }
    }
}
