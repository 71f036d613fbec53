namespace Assets.Scripts.Common {
    /// <summary>
    /// Base of every state machine in the game: game states, item states and input states.
    /// </summary>
    public abstract class GenericState {
        public virtual void Initialize() {
        }

        public virtual void PostInitialize() {
        }

        public virtual void Update(float deltaTime) {
        }

        public virtual void Destroy() {
        }

        /// <summary>
        /// The new state is initialized before the old one is destroyed, so a busy mark is taken
        /// before the old one is given back; the new state is assigned before PostInitialize, so
        /// PostInitialize may switch again.
        /// </summary>
        public static void SwitchState<T>(ref T state, T newState) where T : GenericState {
            if (newState != null) {
                newState.Initialize();
            }

            if (state != null) {
                state.Destroy();
            }

            state = newState;

            if (newState != null) {
                newState.PostInitialize();
            }
        }
    }
}
