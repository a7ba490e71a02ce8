namespace PelnoLor.Hospital.Data
{
    /// <summary>
    /// Basic hospital event without data
    /// </summary>
    public delegate void HospitalEvent();
}
