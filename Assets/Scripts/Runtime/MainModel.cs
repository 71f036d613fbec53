/*
 * Central scene component that owns the game's state machine and the shared objects that states
 * reach through the static Instance. Awake registers the single instance and hides the interface,
 * Start enters PrepareToInitializeState, and Update hands each frame's time and the Escape key to
 * the current state. Fields marked NonSerialized are kept out of the inspector and filled in code;
 * the view pools and animation maps, for example, are filled by InitializePoolsState.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using System;
using System.Collections.Generic;
using GameModel;

namespace Assets.Scripts.Runtime
{
    using UnityEngine;

    public class MainModel : MonoBehaviour
    {
        public static MainModel Instance { get; private set; }
        
        // Properties for editor initialization
        public ItemSetup ItemSetup;
        public GameMapModel Map;
        public Sounds Sounds;
        public Camera MainCamera;
        public Camera BackgroundCamera;
        public Camera InterfaceCamera;
        public GameObject PlayField;
        public tk2dSprite Selection;
        public Transform Hint;
        public AnimatedSpritePool ItemWipePool;
        public SpritePool ManaGrayPool;
        [NonSerialized, HideInInspector] public Vector3 ManaGrayTarget;
        public SpritePool ManaRedPool;
        [NonSerialized, HideInInspector] public Vector3 ManaRedTarget;
        public SpritePool ManaBluePool;
        [NonSerialized, HideInInspector] public Vector3 ManaBlueTarget;
        public MenuBinding Menu;
        public tk2dSpriteAnimator GrayGolem;
        public tk2dSpriteAnimator RedGolem;
        public tk2dSpriteAnimator BlueGolem;

        // lazilly initialized fields
        [NonSerialized, HideInInspector] public ArrayStack<ItemView> ItemPool;
        [NonSerialized, HideInInspector] public ArrayStack<ItemView> EffectPool;
        [NonSerialized, HideInInspector] public ArrayStack<StaticPropView> StaticPropPool;
        [NonSerialized, HideInInspector] public ArrayStack<DynamicPropView> DynamicPropPool;

        // animations lazilly initialized fields
        [NonSerialized, HideInInspector] public Dictionary<EffectType, AnimatedSpritePool> MapMagicPools;
        [NonSerialized, HideInInspector] public Dictionary<PropType, AnimatedSpritePool> MapPropPools;

        [NonSerialized, HideInInspector] public ITwitter Twitter;
        [NonSerialized, HideInInspector] public GameObject[] Slots;
        [NonSerialized, HideInInspector] public AdSupport AdSupport;

        [NonSerialized, HideInInspector] private GameState state;

        private void Awake()
        {
            // A second MainModel destroys its own GameObject and returns, leaving the first
            // instance and its state untouched.
            if (Instance != null)
            {
                Debug.LogError("Duplicate MainModel instance");
                Destroy(gameObject);
                return;
            }

            Instance = this;
            Menu.HideAll();
            PlayField.SetActive(false);
            Application.targetFrameRate = 60;
            
            Twitter = new TwitterAndroidWeb();
        }

        private void Start()
        {
            SetState(new PrepareToInitializeState());
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            if (state != null)
            {
                state.Update(deltaTime);
            }

            // Escape is checked after the state's Update, so if Update switched states this frame,
            // OnBack goes to the new state.
            if (Input.GetKeyDown(KeyCode.Escape) && state != null)
            {
                state.OnBack();
            }
        }

        public void SetState(GameState newState)
        {
            // The field is passed by reference so SwitchState can replace the current state in
            // place.
            GenericState.SwitchState(ref state, newState);
        }

        private void OnTwitterAuthCallback(string url)
        {
            // Forwards the authorization result to the Twitter client created in Awake.
            Twitter.AuthCallback(url);
        }

        private void OnTwitterAuthCancel(string message)
        {
            Twitter.AuthCancel();
        }
    }
}
