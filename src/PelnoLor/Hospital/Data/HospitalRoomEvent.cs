/*
 * Callback signature for events that carry a single hospital room.
 */
namespace PelnoLor.Hospital.Data
{
    public delegate void HospitalRoomEvent(HospitalDataRoom room);
}
