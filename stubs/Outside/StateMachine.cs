// Stand-in for Gamelogic Extensions' StateMachine (outside code, not the kit itself): states with
// optional start, update and stop actions.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
    public class StateMachine<TLabel>
    {
        readonly Dictionary<TLabel, (Action start, Action update, Action stop)> states =
            new Dictionary<TLabel, (Action, Action, Action)>();
        TLabel current;

        public void AddState(TLabel label, Action onStart = null, Action onUpdate = null, Action onStop = null) =>
            states[label] = (onStart, onUpdate, onStop);

        /// <summary>Setting it runs the old state's stop, then the new state's start; a start that
        /// reads CurrentState sees the new state.</summary>
        public TLabel CurrentState
        {
            get => current;
            set
            {
                if (states.TryGetValue(current, out var old)) old.stop?.Invoke();
                current = value;
                if (states.TryGetValue(current, out var next)) next.start?.Invoke();
            }
        }

        public void Update()
        {
            if (states.TryGetValue(current, out var s)) s.update?.Invoke();
        }
    }
}
