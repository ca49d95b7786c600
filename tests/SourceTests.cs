/*
 * Checks how the final crit rate adds up manual, skill and status sources, and that only the local
 * player gets any of it.
 */
using Xunit;

namespace CustomAttributes.Tests
{
	public class SourceTests : PluginTest
	{
		[Fact]
		public void FinalValuesAddEveryKindOfSourceForTheLocalPlayerOnly()
		{
			this.Attributes.ManualCritRateStore("mod.a", 10f);
			// Storing again under the same key replaces the value, so 30 from mod.a plus 5 from
			// mod.b gives 35.
			this.Attributes.ManualCritRateStore("mod.a", 30f);
			this.Attributes.ManualCritRateStore("mod.b", 5f);
			Assert.Equal(35f, this.Attributes.CalculateFinalCritRate());

			CustomAttributeHelper.PassiveCritRateStore(8100, 20f);
			Assert.Equal(35f, this.Attributes.CalculateFinalCritRate());
			this.player.Inventory.SkillKnowledge.LearnedItems.Add(8100);
			Assert.Equal(55f, this.Attributes.CalculateFinalCritRate());

			CustomAttributeHelper.StatusCritRateStore("Rage", 5f);
			this.player.StatusEffectMngr.Statuses["Rage"] = 3;
			// A status adds its value times its level: 5 × 3 = 15, on top of 55.
			Assert.Equal(70f, this.Attributes.CalculateFinalCritRate());

			this.bandit.Inventory.SkillKnowledge.LearnedItems.Add(8100);
			// The AI bandit gets 0 even with the same skill learned.
			Assert.Equal(0f, this.bandit.GetComponent<CustomAttributeComponent>().CalculateFinalCritRate());
		}
	}
}
