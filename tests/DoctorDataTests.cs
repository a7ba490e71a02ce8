using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Prototype;
using Xunit;
using Attribute = NonPlayerCharacter.Doctors.Attribute;

namespace Game.Tests
{
    /// <summary>
    /// A doctor's level up (training, the shop's doctors): the data picks the offered specifications
    /// and attribute and applies the chosen upgrade.
    /// </summary>
    [Collection("Engine")]
    public class DoctorDataTests
    {
        [Fact]
        public void ADoctorPicksSpecificationsAndAnAttributeAndAppliesTheUpgrade()
        {
            if (!Prototypes.Instance.IsInitialized)
            {
                Prototypes.Instance.Initialize();
            }
            if (!Constants.Instance.IsInitialized)
            {
                Constants.Instance.Initialize();
            }
            NamesContainer.Instance.Initialize();

            // The player's level (1) decides the rooms new specifications are for; the rest of the
            // controller is not needed here.
            PropertyInfo instance = typeof(GameController).GetProperty("Instance");
            object previous = instance.GetValue(null);
            var controller = (GameController)RuntimeHelpers.GetUninitializedObject(typeof(GameController));
            typeof(GameController).GetProperty("Player").SetValue(controller, new Player(true));
            instance.SetValue(null, controller);
            try
            {
                DoctorData doctor = NPCFactory.CreateDoctorData(NPCGenders.Female);
                Assert.Equal(SpecificationsData.MaximumCount, doctor.Specifications.UnknownCount);

                SpecificationSelection selection = doctor.PickSpecifications();
                Attribute attribute = doctor.PickAttribute();
                Assert.Same(selection, doctor.PickSpecifications());
                Assert.Contains(attribute, doctor.Attributes);
                // At level 1 only the general practice is an unlocked treatment room.
                Specification specification = selection[0];
                Assert.Equal(new[] { GlobalConstants.FirstRoom }, Enumerable.Range(0, selection.Count).Select(i => selection[i].Type));
                Assert.Equal(0, specification.Level);

                doctor.ApplyUpgrade(specification);
                doctor.ApplyUpgrade(attribute);

                Assert.Equal(1, doctor.Specifications.Get(GlobalConstants.FirstRoom).Level);
                Assert.Equal(SpecificationsData.MaximumCount - 1, doctor.Specifications.UnknownCount);
                Assert.Equal(1, attribute.Level);

                // After a reset the learned specification is offered again, to grow further.
                doctor.ResetUpgrades();
                Assert.Same(doctor.Specifications.Get(GlobalConstants.FirstRoom), doctor.PickSpecifications()[0]);
            }
            finally
            {
                instance.SetValue(null, previous);
            }
        }
    }
}
