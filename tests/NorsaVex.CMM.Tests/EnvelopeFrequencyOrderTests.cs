/*
 * Parses each EUpperEnvelopeFrequency member's XmlEnum name as a number, orders the members by
 * their integer values, and checks that the numbers are then already ascending.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using Xunit;

namespace NorsaVex.CMM.Tests
{
    public class EnvelopeFrequencyOrderTests
    {
        /// <summary>The upper envelope limits' integers rise with the frequencies their XML text names.</summary>
        [Fact]
        public void UpperEnvelopeFrequenciesAscendWithTheirIntegers()
        {
            // Indexing [0] requires every member to carry an XmlEnum attribute; a member without
            // one makes this throw.
            double[] frequencies = Enum.GetValues(typeof(EUpperEnvelopeFrequency)).Cast<EUpperEnvelopeFrequency>().OrderBy(f => (int)f)
                .Select(f => double.Parse(((XmlEnumAttribute)typeof(EUpperEnvelopeFrequency).GetField(f.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name))
                .ToArray();

            Assert.Equal(frequencies.OrderBy(f => f), frequencies);
        }
    }
}
