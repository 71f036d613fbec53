/*
 * Hides menus, the social portrait and name, and the play field behind the loading panel. After
 * 0.1 seconds it adds AdSupport, saves the user and moves to InitializeFacebookMobileState.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;

namespace Assets.Scripts.Runtime
{
	public class PrepareToInitializeState : GameState
	{
		private float time;

		public PrepareToInitializeState() : base()
		{
		}

		public override void PostInitialize()
		{
			time = 0.1f;

			var menu = MainModel.Instance.Menu;

			menu.MainMenu.TextureSocialPortrait.gameObject.SetActive(false);
			menu.MainMenu.LabelSocialName.gameObject.SetActive(false);
			
			menu.HideAll();
			MainModel.Instance.PlayField.SetActive(false);
			MainModel.Instance.Menu.MainMenu.PanelLoading.SetActive(true);
		}

		public override void Update(float deltaTime)
		{
			time -= deltaTime;
			if (time > 0)
				return;

			// Later states call TryLoadInterstitial on AdSupport, so it must be added before play
			// starts.
			MainModel.Instance.AdSupport = MainModel.Instance.gameObject.AddComponent<AdSupport>();

			Persistence.SaveUser();
			MainModel.Instance.SetState(new InitializeFacebookMobileState());
		}
	}
}
