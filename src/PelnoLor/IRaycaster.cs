/*
 * Input target that exposes a depth value alongside its interactable flag.
 */
using UnityEngine;
using PelnoLor.Events;

namespace PelnoLor
{
    public interface IRaycaster : IInputEvent
    {
        float Depth { get; }
    }
}
