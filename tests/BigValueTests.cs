/*
 * Checks BigValue, the number type for large game amounts. Its operators and EnhancePow act on the
 * inner double, and ToIntString turns a value into short text by thousands groups, with one suffix
 * per group.
 */
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // Gold, cat earnings and doll HP are BigValues.
    public class BigValueTests
    {
        [Fact]
        public void Arithmetic_and_comparisons_work_on_the_inner_double()
        {
            BigValue gold = 500;
            gold -= 250;
            gold *= 4;
            Assert.True(gold == 1000);
            Assert.True(gold / 8 > 124 && gold / 8 < 126);
            Assert.True(-gold < BigValue.s_zero);
            Assert.Equal(1024.0, BigValue.EnhancePow(2f, 10).m_innerValue);
            Assert.Equal(1.0, BigValue.EnhancePow(2f, 0).m_innerValue);
            Assert.InRange(BigValue.EnhancePow(1.5f, 1000).m_innerValue, 1.2e176, 1.3e176);
        }

        /// <summary>
        /// xUnit applies Timeout only to async tests, so the call runs in Task.Run. A ToIntString
        /// that never returns on some input then fails after 5 s instead of stalling the run.
        /// </summary>
        [Theory(Timeout = 5000)]
        [InlineData(0.00001, "0")]
        [InlineData(0.25, "0.2")]
        [InlineData(999.9, "999")]
        [InlineData(1550, "1.5K")]
        [InlineData(2.5e6, "2.5M")]
        [InlineData(3e9, "3.0B")]
        [InlineData(4e12, "4.0T")]
        [InlineData(5e15, "5.0aa")]
        [InlineData(double.PositiveInfinity, "179.7dt")]
        public async Task ToIntString_shortens_by_thousands(double value, string shown)
        {
            // The infinity row expects the text of double.MaxValue, about 1.797e308, which is
            // 179.7 in its largest thousands group.
            Assert.Equal(shown, await Task.Run(() => new BigValue(value).ToIntString()));
        }
    }
}
