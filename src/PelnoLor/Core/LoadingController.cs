/*
 * Groups ILoadAsync loaders so they can be started, checked and polled as one. Add registers each
 * loader once, LoadAll and CheckAll call the loaders in registration order, and Done and Checked
 * are true only when every registered loader agrees, which includes an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelnoLor.Core {

    public class LoadingController {

        private readonly List<ILoadAsync> toLoad = new List<ILoadAsync>();

        public bool Done {
            get {
                bool isDone = true;
                // Reads every loader's flag without stopping at the first false one.
                toLoad.Select(v => v.Done).ToList().ForEach(v => isDone &= v);

                return isDone;
            }
        }

        public bool Checked {
            get {
                bool isChecked = true;
                toLoad.Select(v => v.Checked).ToList().ForEach(v => isChecked &= v);

                return isChecked;
            }
        }

        public void Add(ILoadAsync load) {
            // Duplicates are found with Contains, so adding the same loader again keeps the
            // original order.
            if (!toLoad.Contains(load)) {
                toLoad.Add(load);
            }
        }

        public void LoadAll() {
            foreach(ILoadAsync load in toLoad) {
                load.Load();
            }
        }

        public void CheckAll() {
            foreach (ILoadAsync load in toLoad) {
                load.Check();
            }
        }
    }
}
