/*
 * Holds several states of the game's state machine and the menu binding they use. BegRateGameState
 * shows a rating prompt, saves the player's answer and switches to the state it was given.
 * InitializeFacebookMobileState shows the loading panel and hands over to InitializeLanguageState,
 * which reads the Android locale on the UI thread, sets the localisation language and moves on to
 * pool setup. IdleInputState turns a touch into a swap with the selected cell or into touch
 * tracking. CutSceneManager is a separate MonoBehaviour that builds fixed boards at several screen
 * resolutions and writes a PNG of each.
 */
namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;
    using Assets.Scripts.Model;

    using UnityEngine;

    /// <summary>
    /// Each of the three answers writes the vote fields, saves the user and switches to nextState,
    /// so the prompt leaves after one answer.
    /// </summary>
    public class BegRateGameState : GameState
    {
        private readonly GameContext context;
        private readonly GameState nextState;

        public BegRateGameState(GameContext context, GameState nextState)
        {
            this.context = context;
            this.nextState = nextState;
        }

        public override void PostInitialize()
        {
            MainModel.Instance.Menu.HideAll();

            var mainMenu = MainModel.Instance.Menu.MainMenu;
            mainMenu.PanelBegRate.SetActive(true);

            // These assignments replace any earlier onClick handlers on the buttons, so only this
            // state reacts to them while it is active.
            UIEventListener.Get(mainMenu.ButtonBegRateYes).onClick = this.OnYesClicked;
            UIEventListener.Get(mainMenu.ButtonBegRateNo).onClick = this.OnNoClicked;
            UIEventListener.Get(mainMenu.ButtonBegRateDisable).onClick = this.OnNeverClicked;
        }

        public override void Destroy()
        {
            var mainMenu = MainModel.Instance.Menu.MainMenu;

            // Clearing the handlers stops clicks made after the state ends from reaching this
            // instance.
            UIEventListener.Get(mainMenu.ButtonBegRateYes).onClick = null;
            UIEventListener.Get(mainMenu.ButtonBegRateNo).onClick = null;
            UIEventListener.Get(mainMenu.ButtonBegRateDisable).onClick = null;
        }

        /// <summary>
        /// Back counts as No. Passing null skips the button sound, as on every path that is not a
        /// real click.
        /// </summary>
        public override void OnBack()
        {
            this.OnNoClicked(null);
        }

        public override void Update(float deltaTime)
        {
            // This joystick button acts as Yes, again without the button sound.
            if (Input.GetKeyDown(KeyCode.JoystickButton7))
            {
                this.OnYesClicked(null);
            }
        }

        private void OnNoClicked(GameObject go)
        {
            // ignoreEvents is set before the state switch, so a second click or key press before
            // the switch takes effect does nothing.
            if (this.ignoreEvents)
            {
                return;
            }

            if (go != null)
            {
                this.PlayButtonSound();
            }

            this.ignoreEvents = true;

            // No leaves voting enabled and records no vote. Never differs only by setting
            // DisabledVote, and Yes also sets CastedVote. All three store LevelUnlocked in
            // LevelVote.
            this.context.Player.DisabledVote = false;
            this.context.Player.CastedVote = false;
            this.context.Player.LevelVote = this.context.Player.LevelUnlocked;
            // The answer is saved before leaving the state.
            Persistence.SaveUser();

            MainModel.Instance.SetState(this.nextState);
        }

        private void OnNeverClicked(GameObject go)
        {
            if (this.ignoreEvents)
            {
                return;
            }

            if (go != null)
            {
                this.PlayButtonSound();
            }

            this.ignoreEvents = true;

            this.context.Player.DisabledVote = true;
            this.context.Player.CastedVote = false;
            this.context.Player.LevelVote = this.context.Player.LevelUnlocked;
            Persistence.SaveUser();

            MainModel.Instance.SetState(this.nextState);
        }

        private void OnYesClicked(GameObject go)
        {
            if (this.ignoreEvents)
            {
                return;
            }

            if (go != null)
            {
                this.PlayButtonSound();
            }

            this.ignoreEvents = true;

            this.context.Player.DisabledVote = true;
            this.context.Player.CastedVote = true;
            this.context.Player.LevelVote = this.context.Player.LevelUnlocked;
            Persistence.SaveUser();

            // Only Yes calls RateHelper.Rate, after the save and before the state switch.
            RateHelper.Rate();

            MainModel.Instance.SetState(this.nextState);
        }
    }
}

namespace Assets.Scripts.Runtime
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using Assets.Scripts.Common;
    using Assets.Scripts.Model;

    using UnityEngine;

    /// <summary>
    /// Drives an automated screenshot run from Start instead of normal play. It sets up pools and
    /// the game menu, then for each of nine resolutions builds five fixed boards and saves one PNG
    /// per board.
    /// </summary>
    public class CutSceneManager : MonoBehaviour
    {
        private IEnumerator Start()
        {
            // Sound and music are turned off in the stored player settings for the run.
            Persistence.Database.Player.SoundOn = false;
            Persistence.Database.Player.MusicOn = false;

            // Pool setup runs by calling PostInitialize directly, without going through
            // MainModel.SetState.
            var state = new InitializePoolsState();
            state.PostInitialize();

            // The run waits a fixed 32 frames before touching the menu.
            for (var i = 0; i < 32; i++)
            {
                yield return null;
            }

            var model = MainModel.Instance;
            var menu = model.Menu.GameMenu;
            menu.PanelGameDynamicTop.SetActive(true);
            menu.PanelGameStatic.SetActive(true);
            menu.HighlightPowerNineCells.SetActive(false);
            menu.HighlightPowerHorizontal.SetActive(false);
            menu.HighlightPowerVertical.SetActive(false);
            model.Menu.MainMenu.PanelLoading.SetActive(false);
            model.PlayField.SetActive(true);
            model.GrayGolem.gameObject.SetActive(false);
            model.RedGolem.gameObject.SetActive(false);
            model.BlueGolem.gameObject.SetActive(false);

            yield return null;

            // Each resolution finishes before the next starts because Start yields on the nested
            // coroutine. Only the last size is full screen.
            yield return this.StartCoroutine(this.CreateScreenshots(480, 854, false));
            yield return this.StartCoroutine(this.CreateScreenshots(600, 1024, false));
            yield return this.StartCoroutine(this.CreateScreenshots(640, 960, false));
            yield return this.StartCoroutine(this.CreateScreenshots(640, 1136, false));
            yield return this.StartCoroutine(this.CreateScreenshots(720, 1280, false));
            yield return this.StartCoroutine(this.CreateScreenshots(750, 1334, false));
            yield return this.StartCoroutine(this.CreateScreenshots(768, 1024, false));
            yield return this.StartCoroutine(this.CreateScreenshots(768, 1280, false));
            yield return this.StartCoroutine(this.CreateScreenshots(1080, 1920, true));

            Debug.Log("Completed all");
            // After all shots the window goes back to 480 by 854, not full screen.
            Screen.SetResolution(480, 854, false);
        }

        private IEnumerator CreateScreenshots(int w, int h, bool fs)
        {
            Screen.SetResolution(w, h, fs);
            // The one-second wait lets the resolution change take effect before any shot.
            yield return new WaitForSeconds(1);

            var model = MainModel.Instance;

            // Each scene has its own seed and level index. Its lambda runs after the board is
            // built and the golems are hidden, so it can show one golem for that shot.
            yield return this.StartCoroutine(this.FinishSceneAndScreenshot(1, 112, () => { model.GrayGolem.gameObject.SetActive(true); }));
            yield return this.StartCoroutine(this.FinishSceneAndScreenshot(7, 338, () => { model.RedGolem.gameObject.SetActive(true); }));
            yield return this.StartCoroutine(this.FinishSceneAndScreenshot(3, 200, () => { model.BlueGolem.gameObject.SetActive(true); }));
            yield return this.StartCoroutine(this.FinishSceneAndScreenshot(4, 213, () => { }));
            yield return this.StartCoroutine(this.FinishSceneAndScreenshot(5, 320, () => { }));

            Debug.Log("Completed " + w + "x" + h);
        }

        private IEnumerator FinishSceneAndScreenshot(int seed, int levelIndex, Action CreateScene)
        {
            var model = MainModel.Instance;
            // levelIndex is also the PNG file number, so two scenes with the same index would
            // write to one file.
            var levelModel = model.Map.Levels[levelIndex];
            var context = new GameContext(GameModel.GameStyle.Gems, levelModel, levelIndex);

            // Yielding on CreateField lets the board settle before anything is hidden.
            yield return this.StartCoroutine(CreateField(seed, context, levelModel));

            // Selection and hint markers, and the golems of earlier scenes, are hidden so that they
            // do not appear in the shot.
            model.Selection.gameObject.SetActive(false);
            model.Hint.gameObject.SetActive(false);
            model.GrayGolem.gameObject.SetActive(false);
            model.RedGolem.gameObject.SetActive(false);
            model.BlueGolem.gameObject.SetActive(false);

            CreateScene();

            yield return this.StartCoroutine(ScreenshotEncode(levelIndex));

            // The context is destroyed after the shot so the next scene starts on a new board.
            context.Destroy();

            yield return null;
        }

        private static IEnumerator CreateField(int seed, GameContext context, GameLevelModel levelModel)
        {
            // A new game is created with the level's swap limit and stored under the level id
            // before generation.
            context.Player.CurrentGame = context.Player.NewGame(levelModel.LevelId, levelModel.SwapLimit, 0f);
            context.Player.SavedGames[levelModel.LevelId] = context.Player.CurrentGame;
            // Seeding UnityEngine.Random with a fixed value makes its draws repeat from run to
            // run.
            UnityEngine.Random.seed = seed;

            context.GenerateProps(0);
            context.GenerateItems(new Dictionary<GameModel.EffectType, int>());

            // Each frame steps the context by a full second of game time until the grid reports
            // ready.
            while (!context.Grid.IsReady)
            {
                context.Update(1, Time.realtimeSinceStartup);
                yield return null;
            }
        }

        private static IEnumerator ScreenshotEncode(int index)
        {
            // ReadPixels has to run after the frame is rendered, hence the wait for end of frame.
            yield return new WaitForEndOfFrame();

            // The texture covers the whole screen in RGB24, without alpha.
            var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();

            yield return 0;

            Directory.CreateDirectory("ScreenShots");

            // Files go into one folder per actual screen size, named from Screen.width and
            // Screen.height, e.g. ScreenShots/720x1280/Screen-338.png.
            var path = "ScreenShots/" + Screen.width + "x" + Screen.height;
            Directory.CreateDirectory(path);
            File.WriteAllBytes(path + "/Screen-" + index + ".png", texture.EncodeToPNG());
            // The texture is freed once its PNG bytes are written.
            DestroyObject(texture);

            yield return new WaitForSeconds(0.01f);
        }
    }
}

namespace Assets.Scripts.Runtime
{
    using System;

    using UnityEngine;

    /// <summary>
    ///     Класс, биндящий GameMenu.prefab.
    /// </summary>
    [Serializable]
    public class GameMenuBinding
    {
        /// <summary>
        ///     Панель игровых кнопок (пауза, бустеры).
        /// </summary>
        public GameObject PanelGameStatic;

        /// <summary>
        ///     Панель очков и уровня.
        /// </summary>
        public GameObject PanelGameDynamicTop;

        /// <summary>
        ///     Кнопка "Пауза".
        /// </summary>
        public GameObject ButtonPause;

        /// <summary>
        ///     Кнопка "Горизонтальное очищение".
        /// </summary>
        public GameObject ButtonPowerHorizontal;

        /// <summary>
        ///     Подсветка горизонтального очищения.
        /// </summary>
        public GameObject HighlightPowerHorizontal;

        /// <summary>
        ///     Количество маны горизонтального очищения.
        /// </summary>
        public UILabel LabelManaHorizontal;

        /// <summary>
        ///     Кнопка "Вертикальное очищение".
        /// </summary>
        public GameObject ButtonPowerVertical;

        /// <summary>
        ///     Подсветка вертикального очищения.
        /// </summary>
        public GameObject HighlightPowerVertical;

        /// <summary>
        ///     Количество маны вертикального очищения.
        /// </summary>
        public UILabel LabelManaVertical;

        /// <summary>
        ///     Кнопка "Очищение вокруг звезд".
        /// </summary>
        public GameObject ButtonPowerNineCells;

        /// <summary>
        ///     Подсветка очищения вокруг звезд.
        /// </summary>
        public GameObject HighlightPowerNineCells;

        /// <summary>
        ///     Количество маны очищения вокруг звезд.
        /// </summary>
        public UILabel LabelManaNineCells;

        /// <summary>
        ///     Полоска количества осташихся ходов.
        /// </summary>
        public UIProgressBar ProgressBarMoves;

        /// <summary>
        ///     Корень звезд верхней полоски "Лучшего результата".
        /// </summary>
        public Transform StarsBestRoot;

        /// <summary>
        ///     Список звезд верхней полоски "Лучшего результата".
        /// </summary>
        public UISprite[] StarsBest;

        /// <summary>
        ///     Корень звезд верхней полоски "Хорошего результата".
        /// </summary>
        public Transform StarsGoodRoot;

        /// <summary>
        ///     Список звезд верхней полоски "Хорошего результата".
        /// </summary>
        public UISprite[] StarsGood;

        /// <summary>
        ///     Панель паузы.
        /// </summary>
        public GameObject PanelPause;

        /// <summary>
        ///     Кнопка "Продолжить".
        /// </summary>
        public GameObject ButtonPauseResume;

        /// <summary>
        ///     Кнопка "Закрыть игру".
        /// </summary>
        public GameObject ButtonPauseQuit;

        /// <summary>
        ///     Кнопка "Перезапуск".
        /// </summary>
        public GameObject ButtonPauseRestart;

        /// <summary>
        ///     Панель подтверждения рестарта.
        /// </summary>
        public GameObject PanelRestart;

        /// <summary>
        ///     Кнопка "Да".
        /// </summary>
        public GameObject ButtonRestartYes;

        /// <summary>
        ///     Кнопка "Нет".
        /// </summary>
        public GameObject ButtonRestartNo;

        /// <summary>
        ///     Панель проигрыша.
        /// </summary>
        public GameObject PanelLose;

        /// <summary>
        ///     Надпись причины проигрыша.
        /// </summary>
        public UILabel LabelLoseReason;

        /// <summary>
        ///     Кнопка "Заново".
        /// </summary>
        public GameObject ButtonLoseRestart;

        /// <summary>
        ///     Кнопка "Выйти из игры".
        /// </summary>
        public GameObject ButtonLoseQuit;

        /// <summary>
        ///     Панель выигрыша.
        /// </summary>
        public GameObject PanelWin;

        /// <summary>
        ///     Одна или три звезды.
        /// </summary>
        public GameObject[] Stars;

        /// <summary>
        ///     Кнопка "Выйти из игры".
        /// </summary>
        public GameObject ButtonWinQuit;

        /// <summary>
        ///     Кнопка "Заново".
        /// </summary>
        public GameObject ButtonWinRestart;

        /// <summary>
        ///     Кнопка "Продолжить".
        /// </summary>
        public GameObject ButtonWinContinue;

        /// <summary>
        ///     Панель-затемнение.
        /// </summary>
        public GameObject PanelOverlay;

        /// <summary>
        ///     Надпись "Победа".
        /// </summary>
        public GameObject LabelOverlayVictory;

        /// <summary>
        ///     Скрывает все панели "Игрового" меню.
        /// </summary>
        public void HideAll()
        {
            // Only these eight objects are deactivated. Other buttons, labels, bars and highlights
            // are not touched here.
            this.PanelGameStatic.SetActive(false);
            this.PanelGameDynamicTop.SetActive(false);
            this.PanelPause.SetActive(false);
            this.PanelRestart.SetActive(false);
            this.PanelLose.SetActive(false);
            this.PanelWin.SetActive(false);
            this.PanelOverlay.SetActive(false);
            this.LabelOverlayVictory.SetActive(false);
        }
    }
}

namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;

    /// <summary>
    /// Базовое состояние игры.
    /// </summary>
    public abstract class GameState : GenericState
    {
        /// <summary>
        ///     Признак необходимости игнорировать клики кнопок меню.
        /// </summary>
        protected bool ignoreEvents;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameState"/> class.
        /// </summary>
        protected GameState()
        {
        }

        /// <summary>
        /// Вызывает обработку нажатия кнопки "Назад".
        /// </summary>
        public virtual void OnBack()
        {

        }

        /// <summary>
        /// Воспроизводит звук нажатия кнопки.
        /// </summary>
        protected void PlayButtonSound()
        {
            Sounds.PlaySound("Button");
        }
    }
}

namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;
    using Assets.Scripts.Model;

    using UnityEngine;

    /// <summary>
    ///     Состояние нормального игрового процесса.
    /// </summary>
    public class IdleInputState : InputState
    {
        private readonly GameContext context;

        /// <summary>
        ///     Инициализирует новый экземпляр класса <see cref="IdleInputState" />.
        /// </summary>
        /// <param name="controller">Контроллер ввода.</param>
        /// <param name="context">Текущий игровой контекст.</param>
        public IdleInputState(InputController controller, GameContext context)
            : base(controller)
        {
            this.context = context;
        }

        /// <summary>
        ///     Вызывает обработку нажатия на экран.
        /// </summary>
        /// <param name="pos">Позиция касания.</param>
        public override void OnTouchDown(Vector2 pos)
        {
            // Selection is the cell chosen earlier. Without a valid one, the touch starts a new
            // TouchInputState at pos.
            var point = this.context.Selection;

            if (!point.IsValid)
            {
                this.controller.SetInputState(new TouchInputState(this.controller, this.context, pos));
                return;
            }

            // The screen point goes through the main camera into world space, then into PlayField
            // local space, then to a grid cell.
            var worldPos = MainModel.Instance.MainCamera.ScreenToWorldPoint(pos);
            worldPos = MainModel.Instance.PlayField.transform.InverseTransformPoint(worldPos);
            var endPos = GridModel.GridPos(worldPos);

            // A swap needs the touched cell to be orthogonally next to the selection and both
            // cells to be interactable. Otherwise the touch is handled as a fresh one.
            if (this.IsSelectionNearby(endPos.X, endPos.Y) && this.context.Grid.CanInteract(endPos.X, endPos.Y)
                && this.context.Grid.CanInteract(point.X, point.Y))
            {
                // The input state is left unchanged when a swap begins.
                ItemSwapState.BeginSwap(this.context.Grid[this.context.Selection], this.context.Grid[endPos]);
            }
            else
            {
                this.controller.SetInputState(new TouchInputState(this.controller, this.context, pos));
            }
        }

        private bool IsSelectionNearby(int x, int y)
        {
            var point = this.context.Selection;

            if (!point.IsValid)
            {
                return false;
            }

            // Exactly one axis must differ by one. Example: with selection (3,4), cells (4,4) and
            // (3,5) qualify, while diagonal (4,5) and (3,4) itself do not.
            return ((x == point.X + 1 || x == point.X - 1) && y == point.Y) ||
                   ((y == point.Y + 1 || y == point.Y - 1) && x == point.X);
        }
    }
}

namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Model;

    using UnityEngine;

    /// <summary>
    /// Состояние инициализации платформы Facebook Mobile.
    /// </summary>
    public class InitializeFacebookMobileState : GameState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InitializeFacebookMobileState"/> class.
        /// </summary>
        public InitializeFacebookMobileState()
        {
        }

        /// <summary>
        /// Вызывает инициализацию состояния.
        /// </summary>
        public override void PostInitialize()
        {
            // Both cameras are enabled and only the loading panel is shown before moving on.
            MainModel.Instance.MainCamera.enabled = true;
            MainModel.Instance.InterfaceCamera.enabled = true;

            MainModel.Instance.Menu.HideAll();
            MainModel.Instance.Menu.MainMenu.PanelLoading.SetActive(true);

            // The switch happens during PostInitialize, so this state does no work in Update.
            MainModel.Instance.SetState(new InitializeLanguageState());
        }
    }

    /// <summary>
    /// Does its work on its first Update rather than in PostInitialize, then moves to
    /// InitializePoolsState.
    /// </summary>
    public class InitializeLanguageState : GameState
    {
        /// <summary>
        /// This is written on the Android UI thread and read on the Unity thread, both under
        /// Constants.Lock. Null means the locale has not been read yet.
        /// </summary>
        private string lang;

        public InitializeLanguageState()
        {
        }

        public override void Update(float deltaTime)
        {
            // This call blocks the current frame until the UI thread has supplied the language.
            this.SetupAndroidLanguage();
            MainModel.Instance.SetState(new InitializePoolsState());
        }

        private void SetupLanguage(string lang)
        {
            Debug.Log("Locale: " + lang);

            // Russian variants select Russian and any other value selects English. Example: "ru"
            // or "rus" gives Russian, while "uk" or "en" gives English.
            switch (lang)
            {
                case "ru":
                case "ru-RU":
                case "ru_RU":
                case "rus":
                case "Russian":
                    Localization.language = "Russian";
                    break;
                default:
                    Localization.language = "English";
                    break;
            }
        }

        private void SetupAndroidLanguage()
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // runOnUiThread posts the locale read to the Android UI thread; this thread then waits
            // for it.
            activity.Call("runOnUiThread", new AndroidJavaRunnable(this.SetupAndroidLanguageUiThread));

            lock (Constants.Lock)
            {
                // Monitor.Wait releases the lock while waiting and takes it back when pulsed. The
                // loop re-checks lang, so if it is already set the wait is skipped, and an early
                // wake waits again.
                while (this.lang == null)
                {
                    System.Threading.Monitor.Wait(Constants.Lock);
                }

                this.SetupLanguage(this.lang);
            }
        }

        private void SetupAndroidLanguageUiThread()
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // The language comes from Resources, then Configuration, then its locale field, then
            // getLanguage.
            var resources = activity.Call<AndroidJavaObject>("getResources");
            var configuration = resources.Call<AndroidJavaObject>("getConfiguration");
            var locale = configuration.Get<AndroidJavaObject>("locale");

            lock (Constants.Lock)
            {
                // Setting lang and pulsing under the same lock the waiter holds means the pulse
                // cannot fall between the waiter's null check and its Wait.
                this.lang = locale.Call<string>("getLanguage");
                System.Threading.Monitor.Pulse(Constants.Lock);
            }
        }
    }
}
