/*
 * Checks NotificationHelper's text conversions in both directions. Every verbiage target and
 * response strategy, plus four choice option types, must survive a humanize-then-reverse round
 * trip. It also checks that target names differ even when case is ignored, that strategy text
 * matches regardless of case, and that unknown text maps to default values or null.
 */
using System;
using System.Linq;
using Alrerel.Models;
using Xunit;

namespace Alrerel.Tests
{
    public class NotificationHelperTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own helper.
        /// </summary>
        private readonly NotificationHelper _helper = new NotificationHelper();

        [Fact]
        public void EveryHumanizedNameReadsBackAsItsValue()
        {
            foreach (var target in Enum.GetValues<NotificationGraphVerbiageTargets>())
                Assert.Equal(target, _helper.ReverseTargetHumanization(_helper.HumanizeTargetType(target)));
            foreach (var strategy in Enum.GetValues<NotificationResponseStrategy>())
                Assert.Equal(strategy, _helper.ReverseResponseStrategyHumanization(_helper.HumanizeResponseStrategy(strategy)));
            // Only these four choice option types are round-tripped.
            foreach (var choice in new[] { NotificationGraphNodeChoiceOptionType.Generic, NotificationGraphNodeChoiceOptionType.Callbridge, NotificationGraphNodeChoiceOptionType.Followup, NotificationGraphNodeChoiceOptionType.RecipientNotAvailable })
                Assert.Equal(choice, _helper.ReverseResponseChoiceHumanization(_helper.HumanizeResponseChoice(choice)));
        }

        [Fact]
        public void NamesAreDistinctAndUnknownTextFallsBackToTheDefaults()
        {
            var targets = Enum.GetValues<NotificationGraphVerbiageTargets>().Select(_helper.HumanizeTargetType).ToList();
            // Compared ignoring case, so two targets whose names differ only in case would fail
            // here.
            Assert.Equal(targets.Count, targets.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            Assert.Equal(_helper.HumanizeResponseStrategy(NotificationResponseStrategy.Callout), _helper.HumanizeResponseStrategy("callout"));
            // Unknown text falls back to Default for targets and to Broadcast for strategies,
            // rather than throwing.
            Assert.Equal(NotificationGraphVerbiageTargets.Default, _helper.ReverseTargetHumanization("no such target"));
            Assert.Equal(NotificationResponseStrategy.Broadcast, _helper.ReverseResponseStrategyHumanization("no such strategy"));
            // The string overload of HumanizeResponseStrategy returns null for text it does not
            // recognise.
            Assert.Null(_helper.HumanizeResponseStrategy("no such strategy"));
        }
    }
}
