/*
 * Checks that LoadNameConfiguration joins the chosen components in list order with the two
 * separators and leaves out empty or null values.
 */
using System.Collections.Generic;
using teltaVik.Reports;
using Xunit;

namespace teltaVik.Tests
{
    public class LoadNameConfigurationTests
    {
        [Fact]
        public void BuildsLoadNameInChosenOrderLeavingOutEmptyValues()
        {
            var configuration = new LoadNameConfiguration
            {
                SelectedComponents = new List<string> { "LoadName", "CircuitNumber", "Notes" },
                Separator1 = "/",
                Separator2 = " - "
            };

            // The arguments map to circuit number, notes and load name, so the list order
            // LoadName, CircuitNumber, Notes gives "Licht" + "/" + "1.1" + " - " + "Flur".
            Assert.Equal("Licht/1.1 - Flur", configuration.BuildLoadName("1.1", "Flur", "Licht"));
            // With the circuit number empty only two parts remain, and "/" is the separator that
            // joins them.
            Assert.Equal("Licht/Flur", configuration.BuildLoadName("", "Flur", "Licht"));
            // When every component is empty or null, the result is the placeholder "<ohne>".
            Assert.Equal("<ohne>", configuration.BuildLoadName("", null, ""));
        }
    }
}
