/*
 * Spectrum of a sampled curve: a radix-2 fast Fourier transform and the modulus of each bin.
 * FFT uses the largest power-of-two number of samples from the start of the input, so the result
 * has N = 2^k points with N no larger than the input length; bin i is the frequency
 * i * sampleRate / N. With invert set it computes the inverse transform (divided by N).
 */
using System;
using Complex = System.Numerics.Complex;

namespace GaldeVik.GeneralService
{
    public static class FFTTransform
    {
        public static Complex[] FFT(double[] data, bool invert)
        {
            int n = 1;
            while (n * 2 <= data.Length)
            {
                n *= 2;
            }
            if (data.Length == 0)
            {
                return new Complex[0];
            }
            Complex[] a = new Complex[n];
            for (int i = 0; i < n; i++)
            {
                a[i] = new Complex(data[i], 0);
            }

            // Bit-reversal permutation, then butterflies of growing length.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    Complex t = a[i]; a[i] = a[j]; a[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = 2 * Math.PI / len * (invert ? 1 : -1);
                Complex wlen = new Complex(Math.Cos(ang), Math.Sin(ang));
                for (int i = 0; i < n; i += len)
                {
                    Complex w = Complex.One;
                    for (int j = 0; j < len / 2; j++)
                    {
                        Complex u = a[i + j];
                        Complex v = a[i + j + len / 2] * w;
                        a[i + j] = u + v;
                        a[i + j + len / 2] = u - v;
                        w *= wlen;
                    }
                }
            }
            if (invert)
            {
                for (int i = 0; i < n; i++)
                {
                    a[i] /= n;
                }
            }
            return a;
        }

        /// <summary>
        /// The modulus of each complex value.
        /// </summary>
        public static double[] Cmp2Mdl(Complex[] data)
        {
            double[] mdl = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                mdl[i] = data[i].Magnitude;
            }
            return mdl;
        }
    }
}
