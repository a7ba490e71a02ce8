/*
 * Hierarchy paths of the tutorial: a GameObject path is the names from the scene root down to the
 * object joined with " > " (e.g. "UI > dialog_TransferPatients > panel_BackgroundDialog > btn_Close",
 * as the tutorial's hand offsets name them). Create builds the path of a transform, Find resolves a path to
 * the active GameObject it names (null while there is none).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alvario.Extensions
{
    public static class HierarchyPathExtension
    {
        private const string Separator = " > ";

        public static string Create(this Transform transform)
        {
            List<string> names = new List<string>();
            for (Transform current = transform; current != null; current = current.parent)
            {
                names.Insert(0, current.name);
            }

            return string.Join(Separator, names.ToArray());
        }

        public static GameObject Find(this string hierarchyPath)
        {
            return GameObject.Find("/" + hierarchyPath.Replace(Separator, "/"));
        }
    }
}
