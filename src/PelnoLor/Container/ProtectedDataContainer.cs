/*
 * Raw data container for protected, downloaded data, named after its request (e.g. "MainTutorial").
 * When the raw data arrives, it becomes the Loaded text as it is, and InitializeAfterDecrypt is called.
 */
namespace PelnoLor.Container
{
    public abstract class ProtectedDataContainer : RawDataContainer
    {
        private string rawData;

        protected ProtectedDataContainer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Loaded { get; private set; }

        public override string RawData
        {
            get { return rawData; }
            set
            {
                rawData = value;
                Loaded = value;
                InitializeAfterDecrypt();
            }
        }

        protected abstract void InitializeAfterDecrypt();
    }
}
