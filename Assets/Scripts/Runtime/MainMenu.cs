/*
 * Holds the main menu's scene references and runs the main menu state. MainMenuState shows the
 * menu panel on entry, binds the buttons to handlers and unbinds them in Destroy. The sound,
 * music, hints and ads buttons flip a persisted setting, save the database and call
 * UpdateInterface, which redraws sprites and labels from the stored values so the screen matches
 * what was saved. Play moves to SelectChapterState, and back quits the application.
 */
using System;
using UnityEngine;
using Assets.Scripts.Common;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Serializable so its fields can be assigned in the inspector through the MainMenu field of
    /// MenuBinding.
    /// </summary>
    [Serializable]
    public class MainMenuBinding
    {
        public GameObject PanelLoading;
        public GameObject Panel;
        public GameObject ButtonPlay;
        public GameObject ButtonRate;
        public GameObject ButtonAds;
        public UILabel LabelAds;
        public UISprite ButtonSound;
        public UISprite ButtonMusic;
        public GameObject ButtonHints;
        public UILabel LabelHints;

        public GameObject PanelSocial;
        public UILabel LabelSocialName;
        public UITexture TextureSocialPortrait;
        public GameObject ButtonTwitter;

        public GameObject PanelTwitter;
        public UIInput InputTweet;
        public GameObject ButtonTweetSubmit;
        public GameObject ButtonTweetBack;

        public GameObject PanelBegRate;
        public GameObject ButtonBegRateYes;
        public GameObject ButtonBegRateNo;
        public GameObject ButtonBegRateDisable;

        /// <summary>
        /// PanelTwitter and PanelBegRate go through Unity's object truth test, so they may be left
        /// unassigned; the other three panels must be set.
        /// </summary>
        public void HideAll()
        {
            PanelLoading.SetActive(false);
            Panel.SetActive(false);
            PanelSocial.SetActive(false);
            if (PanelTwitter)
            {
                PanelTwitter.SetActive(false);
            }
            if (PanelBegRate)
            {
                PanelBegRate.SetActive(false);
            }
        }
    }

    public class MainMenuState : GameState
    {
        public override void PostInitialize()
        {
            MainModel.Instance.Menu.HideAll();
            MainModel.Instance.PlayField.SetActive(false);
            MainMenuBinding mainMenu = MainModel.Instance.Menu.MainMenu;
            mainMenu.Panel.SetActive(true);

            UIEventListener.Get(mainMenu.ButtonPlay).onClick = OnPlayClicked;
            UIEventListener.Get(mainMenu.ButtonSound.gameObject).onClick = OnSoundClicked;
            UIEventListener.Get(mainMenu.ButtonMusic.gameObject).onClick = OnMusicClicked;
            UIEventListener.Get(mainMenu.ButtonRate).onClick = OnRateClicked;
            UIEventListener.Get(mainMenu.ButtonHints).onClick = OnHintsClicked;
            UIEventListener.Get(mainMenu.ButtonAds).onClick = OnAdsClicked;
            // The Twitter button is optional; without it no handler is bound here or cleared in
            // Destroy.
            if (mainMenu.ButtonTwitter)
            {
                UIEventListener.Get(mainMenu.ButtonTwitter).onClick = OnTwitterClicked;
            }
            UpdateInterface();
        }

        /// <summary>
        /// Rating counts as having voted: both flags are set and saved before RateHelper.Rate runs.
        /// </summary>
        private static void OnRateClicked(GameObject go)
        {
            Persistence.Database.Player.DisabledVote = true;
            Persistence.Database.Player.CastedVote = true;
            Persistence.SaveDatabase();
            RateHelper.Rate();
        }

        private static void UpdateInterface()
        {
            MainMenuBinding mainMenu = MainModel.Instance.Menu.MainMenu;
            mainMenu.ButtonSound.spriteName = Persistence.Database.Player.SoundOn ? "ButtonSound" : "ButtonSoundOff";
            mainMenu.ButtonMusic.spriteName = Persistence.Database.Player.MusicOn ? "ButtonMusic" : "ButtonMusicOff";

            bool hintsOn = Persistence.Database.Player.HintsOn;
            // Both the label colour and its localized text follow the stored HintsOn flag.
            mainMenu.LabelHints.color = hintsOn
                ? new Color32(1, 56, 71, 255)
                : new Color32(48, 48, 48, 255);
            mainMenu.LabelHints.text = Localization.Get(hintsOn ? "Hints On" : "Hints Off");
            // Shows the stored ad mode: the full-screen text when InterstitialEnabled is true, the
            // banner text otherwise.
            mainMenu.LabelAds.text = Localization.Get(Persistence.Database.InterstitialEnabled ? "Ads Full Screen" : "Ads Banner");
        }

        public override void Update(float deltaTime)
        {
            // Joystick button 7 acts like the Play button; passing null skips the click sound.
            if (Input.GetKeyDown(KeyCode.JoystickButton7))
            {
                OnPlayClicked(null);
            }
        }

        public override void Destroy()
        {
            MainMenuBinding mainMenu = MainModel.Instance.Menu.MainMenu;
            UIEventListener.Get(mainMenu.ButtonPlay).onClick = null;
            UIEventListener.Get(mainMenu.ButtonSound.gameObject).onClick = null;
            UIEventListener.Get(mainMenu.ButtonMusic.gameObject).onClick = null;
            UIEventListener.Get(mainMenu.ButtonRate).onClick = null;
            UIEventListener.Get(mainMenu.ButtonHints).onClick = null;
            UIEventListener.Get(mainMenu.ButtonAds).onClick = null;
            if (mainMenu.ButtonTwitter)
            {
                UIEventListener.Get(mainMenu.ButtonTwitter).onClick = null;
            }
        }

        private void OnPlayClicked(GameObject go)
        {
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            // Set before switching so repeated clicks or joystick presses cannot start chapter
            // selection twice.
            ignoreEvents = true;
            MainModel.Instance.SetState(new SelectChapterState());
        }

        private void OnSoundClicked(GameObject go)
        {
            if (ignoreEvents) return;
            PlayButtonSound();
            // Each toggle flips the setting, saves it at once and redraws, so the change persists
            // without a separate save step.
            Persistence.Database.Player.SoundOn = !Persistence.Database.Player.SoundOn;
            Persistence.SaveDatabase();
            UpdateInterface();
        }

        private void OnMusicClicked(GameObject go)
        {
            if (ignoreEvents) return;
            PlayButtonSound();
            Persistence.Database.Player.MusicOn = !Persistence.Database.Player.MusicOn;
            Persistence.SaveDatabase();
            UpdateInterface();
        }

        private void OnAdsClicked(GameObject go)
        {
            PlayButtonSound();
            Persistence.Database.InterstitialEnabled = !Persistence.Database.InterstitialEnabled;
            Persistence.SaveDatabase();
            UpdateInterface();
        }

        private void OnHintsClicked(GameObject go)
        {
            if (ignoreEvents) return;
            PlayButtonSound();
            Persistence.Database.Player.HintsOn = !Persistence.Database.Player.HintsOn;
            Persistence.SaveDatabase();
            UpdateInterface();
        }

        private void OnTwitterClicked(GameObject go)
        {
            if (ignoreEvents) return;
            PlayButtonSound();
            MainModel.Instance.Twitter.SignIn();
        }

        /// <summary>
        /// Handle the back button
        /// </summary>
        public override void OnBack()
        {
            // Once set, ignoreEvents also blocks every handler here that checks it while the
            // application shuts down.
            if (ignoreEvents) return;
            ignoreEvents = true;
            Application.Quit();
        }
    }
}
