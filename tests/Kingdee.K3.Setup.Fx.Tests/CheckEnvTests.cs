/*
 * Tests the environment-check flow: a CheckEnvBase subclass hands its items over through
 * RegisterCheckItems, and Check runs them, returns the failing ones, sets isVaild and raises
 * PropertyChanged as Progress advances.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class CheckEnvTests
    {
        private class Item : CheckEnvItemBase
        {
            public Func<bool> Result { get; set; }

            public override bool Check()
            {
                return Result();
            }
        }

        private class Checks : CheckEnvBase
        {
            private readonly CheckEnvItemBase[] items;

            public Checks(params CheckEnvItemBase[] items)
            {
                this.items = items;
            }

            public override void RegisterCheckItems(ref List<CheckEnvItemBase> items)
            {
                items.AddRange(this.items);
            }
        }

        private static Item NewItem(string name, bool mandatory, Func<bool> result)
        {
            return new Item { Name = name, Description = name, MustBeInstalled = mandatory, Result = result };
        }

        [Fact]
        public void CheckReturnsTheFailedItemsAndReportsProgress()
        {
            Sessions.New();
            Item valid = NewItem("valid", true, () => true);
            Item optional = NewItem("optional", false, () => false);
            Item processed = NewItem("processed", true, () => false);
            processed.ErrorProcessState = ErrorProcessState.Processed;
            Item throwing = NewItem("throwing", false, () => { throw new InvalidOperationException("no access"); });
            var checks = new Checks(valid, optional, processed, throwing);
            var progress = new List<int>();
            checks.PropertyChanged += (sender, e) => progress.Add(checks.Progress);

            List<CheckEnvItemBase> failed = checks.Check();

            // Stays true because every failing item is optional or marked Processed; the throwing
            // item counts as failed instead of ending the check.
            Assert.True(checks.isVaild);
            Assert.Equal(new CheckEnvItemBase[] { optional, processed, throwing }, failed);
            // For four items the expected sequence starts at 5 and 10, then climbs by 100 / 4 = 25
            // four times to reach 100.
            Assert.Equal(new[] { 5, 10, 25, 50, 75, 100 }, progress);

            Item mandatory = NewItem("mandatory", true, () => false);
            checks = new Checks(valid, mandatory);
            Assert.Equal(new CheckEnvItemBase[] { mandatory }, checks.Check());
            // One mandatory item that fails and is not marked Processed is enough to make the
            // result invalid.
            Assert.False(checks.isVaild);

            var none = new CheckActionNull();
            // CheckActionNull registers nothing, so it yields no failures and stays valid.
            Assert.Empty(none.Check());
            Assert.True(none.isVaild);
        }
    }
}
