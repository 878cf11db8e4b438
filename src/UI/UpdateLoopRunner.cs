using System;
using UnityEngine;

namespace UI
{
    // Forwards Unity's Update to a delegate.
    internal sealed class UpdateLoopRunner : MonoBehaviour
    {
        /// <summary>
        /// Runs only while this component is enabled and its object active; a null Tick skips the
        /// frame.
        /// </summary>
        public Action Tick;

        private void Update() => Tick?.Invoke();
    }

    // LateUpdate version of UpdateLoopRunner: with [DefaultExecutionOrder(1000)] it runs after
    // the other scripts' updates within the frame.
    [DefaultExecutionOrder(1000)]
    internal sealed class LateUpdateLoopRunner : MonoBehaviour
    {
        public Action Tick;

        private void LateUpdate() => Tick?.Invoke();
    }
}
