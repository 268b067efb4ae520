/*
 * Loads one scene at a time asynchronously and reports when it is ready to activate.
 */
using System.Collections;
using Assets.Common.Source;
using UnityEngine;

namespace Assets.Common.Source
{
    class SFLevelLoader : SFSingleton<SFLevelLoader>
    {
        private AsyncOperation _asyncLoad;

        private SFLevelLoader()
        {
            
        }


        public IEnumerator LoadLevelAsync(string level, bool allowSceneActivation, System.Action loadLevelCallBackActionHandler)
        {
            // Waits until ResetState clears the previous load, so a skipped ResetState blocks
            // every later load.
            while (_asyncLoad != null)
                yield return null;

            _asyncLoad = Application.LoadLevelAsync(level);
            _asyncLoad.allowSceneActivation = allowSceneActivation;

            // With scene activation off, Unity holds progress at 0.9, so the callback runs once
            // loading finishes but before the scene switches.
            while (_asyncLoad.progress < 0.9f)
            {
                SFDebug.Log("Progress : " + _asyncLoad.progress);
                yield return new WaitForEndOfFrame();
            }

            loadLevelCallBackActionHandler.Invoke();
        }

        public void ResetState()
        {
            // Lets a held scene activate and frees the loader; calling it before any load
            // dereferences a null _asyncLoad.
            _asyncLoad.allowSceneActivation = true;
            _asyncLoad = null;
        }
    }
}
