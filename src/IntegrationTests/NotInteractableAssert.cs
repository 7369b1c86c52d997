/*
 * Fails unless the Button found at a scene path has interactable switched off.
 */
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace IntegrationTests
{
    public class NotInteractableAssert : BaseSimpleAssert
    {
        private readonly string _path;
        
        public NotInteractableAssert(string path)
        {
            _path = path;
        }
        
        protected override void InternalPerformAssert()
        {
            var button = new MonoFinder<Button>(new GameObjectFinder(_path));
            // The finder receives this step and the Index that Setup assigned.
            Assert.False(button.Find(this, Index).interactable, "interactable");
        }
    }
}
