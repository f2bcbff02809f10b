/*
 * Checks that FFTTransform.FFT followed by Cmp2Mdl puts a sine's peak in the right bin, and that
 * scaling the magnitude by 2/N gives back its amplitude.
 */
using System;
using System.Linq;
using System.Numerics;
using GaldeVik.GeneralService;
using Xunit;

namespace GaldeVik.Tests
{
    // The spectrum curve analysis draws: FFT then Cmp2Mdl, amplitude scaled by 2/N.
    public class SpectrumTests
    {
        [Fact]
        public void SinePeaksAtItsFrequency()
        {
            double rate = 1000, freq = 125, amp = 3;
            // The 1100 samples give a 1024-point spectrum, as asserted below. The 0.5 offset lands
            // in bin 0, which the peak search skips.
            double[] y = Enumerable.Range(0, 1100).Select(i => 0.5 + amp * Math.Sin(2 * Math.PI * freq * i / rate)).ToArray();

            Complex[] spec = FFTTransform.FFT(y, false);
            double[] mdl = FFTTransform.Cmp2Mdl(spec);

            Assert.Equal(1024, spec.Length);
            int peak = Enumerable.Range(1, mdl.Length / 2 - 1).OrderByDescending(i => mdl[i]).First();
            // With N = 1024, bin 128 is the peak, and 128 * 1000 / 1024 = 125. Precision 0
            // compares the values rounded to whole numbers.
            Assert.Equal(freq, peak * rate / mdl.Length, 0);
            Assert.Equal(amp, mdl[peak] * 2 / mdl.Length, 0);
        }
    }
}
