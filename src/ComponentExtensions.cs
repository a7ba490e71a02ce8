/*
 * Extension methods that search a hierarchy. The Anchestors methods search the object and its
 * children, inactive ones included, and take the first match or the first one with a given name.
 * GetComponentInPredecessors walks up through the parents.
 */
using System.Linq;

// ReSharper disable once CheckNamespace
namespace UnityEngine {
    /// <summary>
    /// Hierarchy searches of the game. "Anchestors" are the object itself and everything below it (inactive ones included),
    /// "Predecessors" are the parents above it.
    /// </summary>
    public static class ComponentExtensions {
        public static T GetComponentInAnchestorsByName<T>(this Component component, string name) {
            // The cast through object lets any T be read as a Component for its name, so a T that
            // is not a Component throws InvalidCastException.
            return component.GetComponentsInAnchestors<T>().FirstOrDefault(c => ((Component)(object)c).name == name);
        }

        public static T GetComponentInAnchestorsByName<T>(this GameObject gameObject, string name) {
            return gameObject.transform.GetComponentInAnchestorsByName<T>(name);
        }

        public static T GetComponentInAnchestor<T>(this Component component) {
            return component.GetComponentsInAnchestors<T>().FirstOrDefault();
        }

        public static T GetComponentInAnchestor<T>(this GameObject gameObject) {
            return gameObject.transform.GetComponentInAnchestor<T>();
        }

        public static T[] GetComponentsInAnchestors<T>(this Component component) {
            return component.GetComponentsInChildren<T>(true);
        }

        public static T GetComponentInPredecessors<T>(this Component component) {
            // Starting at the parent leaves the component's own object out, and the first parent
            // that has a T ends the walk.
            for (Transform parent = component.transform.parent; parent != null; parent = parent.parent) {
                T result = parent.GetComponent<T>();

                if (result != null)
                    return result;
            }

            return default(T);
        }
    }
}
