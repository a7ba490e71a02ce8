// Stand-in for the TUNE tracking SDK: TuneEvent, an event to measure with its optional values.
namespace TuneSDK
{
    public struct TuneEvent
    {
        public string name;
        public int? level;
        public double? revenue;
        public string currencyCode;

        public TuneEvent(string name)
        {
            this.name = name;
            level = null;
            revenue = null;
            currencyCode = null;
        }
    }
}
