/// <summary>
/// The balancing tables; each name is the file name below Config/Assets.
/// </summary>
public enum Tables
{
    Rooms,
    Diseases,
    DiseaseQualities,
    DoctorAttributes,
    Medicines,
    MedicineQualities,
    Processes,
    QuestGoals,
    Quests,
    Upgrades,
    Levels,
    PaymentOffers,
    PaymentRewards,
    DoctorLevels,
    Achievements,
    Conditions,
    PaymentSales,
    DailyLoginRewards,
    Constants
}
