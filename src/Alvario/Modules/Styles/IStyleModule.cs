/*
 * Declares a module that applies a named style to a GameObject.
 */
using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.Styles
{
    public interface IStyleModule : IModule
    {
        void ApplyStyleOnGameObject(string styleName, GameObject g, bool inEditor = false);
    }
}
