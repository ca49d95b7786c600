/*
 * Follows one floating text through the text manager's private event list and pools, read by
 * reflection. The text is created by a crit, placed on screen, hidden while a menu is open,
 * returned to its pool and then reused for a miss.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CustomAttributes.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CustomAttributes.Tests
{
	public class TextTests : PluginTest
	{
		[Fact]
		public void FloatingTextRisesOverTheHitHidesUnderAMenuAndIsReused()
		{
			List<TextInfo> events = (List<TextInfo>)typeof(TextDisplayManager).GetField("AttEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			List<Text>[] pools = (List<Text>[])typeof(TextDisplayManager).GetField("TextPools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Two seconds is longer than the 1.6 after which a text is back in its pool, so
			// leftover texts expire before pool 0 is emptied.
			PlayerLoop.RunFrame(2f);
			pools[0].Clear();
			this.Attributes.ManualCritRateStore("test", 100f);
			Host.Hit(this.player, this.bandit, 20f);
			Text text = events.Single().refTexts[0];
			Assert.Equal(("CRIT!", Color.red, 20, "Philosopher-Regular"), (text.text, text.color, text.fontSize, text.font.name));

			// Half a second on, 0.25 over the bandit's hit point, seen straight ahead from the player's camera.
			PlayerLoop.RunFrame(0.5f);
			Assert.True(text.gameObject.activeSelf);
			// The text is straight ahead of the camera, so it sits at half of the 1920-pixel
			// width.
			Assert.Equal(960f, text.transform.position.x);
			Assert.Equal(507.3f, text.transform.position.y, 0.1f);

			this.player.CharacterUI.CurrentMenu = new MenuPanel { IsDisplayed = true };
			PlayerLoop.RunFrame(0.5f);
			Assert.False(text.gameObject.activeSelf);

			PlayerLoop.RunFrame(0.6f);
			Assert.Empty(events);
			// After 1.6 seconds in all, the event is gone and its Text is the only entry in pool
			// 0.
			Assert.Same(text, pools[0].Single());
			this.Attributes.ManualAvoidanceStore("test", 100f);
			Host.Hit(this.bandit, this.player, 15f);
			Assert.Same(text, events.Single().refTexts[0]);
			Assert.Equal(("Miss!", Color.gray, true), (text.text, text.color, text.gameObject.activeSelf));
		}
	}
}
