/*
 * Evaluates a cosine colour gradient, colour = a + b·cos(2π(c·t + d)), per channel. Each channel's
 * coefficients sit in one vector, with x, y, z and w holding a, b, c and d. The CoeffsA to CoeffsD
 * properties regroup them per coefficient across the three channels, and Packed4x4 puts all four
 * into one matrix. A clipboard parser reads four bracketed rows of numbers, and
 * TryParseConfigFromClipboard transposes them into the channel vectors.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia.HDRP
{
    [CreateAssetMenu(fileName = "Rainbow1", menuName = "Brivatia/HDRP/Gradient Coefficients")]
    public class GradientCoefficients : ScriptableObject
    {
        [SerializeField]
        public Vector4 CoeffRed = new Vector4(0.5f, 0.5f, 1f, 0.0000f);
        [SerializeField]
        public Vector4 CoeffGreen = new Vector4(0.5f, 0.5f, 1f, 0.3333f);
        [SerializeField]
        public Vector4 CoeffBlue = new Vector4(0.5f, 0.5f, 1f, 0.6667f);

        private const float _twoPI = Mathf.PI * 2;

        public Vector3 CoeffsA
        {
            get
            {
                return new Vector3(CoeffRed.x, CoeffGreen.x, CoeffBlue.x);
            }
        }

        public Vector3 CoeffsB
        {
            get
            {
                return new Vector3(CoeffRed.y, CoeffGreen.y, CoeffBlue.y);
            }
        }
        public Vector3 CoeffsC
        {
            get
            {
                return new Vector3(CoeffRed.z, CoeffGreen.z, CoeffBlue.z);
            }
        }
        /// <summary>
        /// These are CoeffsC and CoeffsD scaled by 2π, so CoeffsC2·t + CoeffsD2 equals the phase
        /// Evaluate computes.
        /// </summary>
        public Vector3 CoeffsC2
        {
            get
            {
                return new Vector3(CoeffRed.z * _twoPI, CoeffGreen.z * _twoPI, CoeffBlue.z * _twoPI);
            }
        }
        public Vector3 CoeffsD
        {
            get
            {
                return new Vector3(CoeffRed.w, CoeffGreen.w, CoeffBlue.w);
            }
        }
        public Vector3 CoeffsD2
        {
            get
            {
                return new Vector3(CoeffRed.w * _twoPI, CoeffGreen.w * _twoPI, CoeffBlue.w * _twoPI);
            }
        }

        /// <summary>
        /// The Vector3 columns widen to Vector4 with w = 0. The columns are a, b, c and d, rows 0
        /// to 2 are red, green and blue, and row 3 is zero.
        /// </summary>
        public Matrix4x4 Packed4x4
        {
            get
            {
                return new Matrix4x4(CoeffsA, CoeffsB, CoeffsC, CoeffsD);
            }
        }

        /// <summary>
        /// The result is not clamped, so a + b above 1 or a − b below 0 yields channel values
        /// outside 0..1. The Color constructor sets alpha to 1.
        /// </summary>
        public Color Evaluate(float t)
        {
            var phase = (CoeffsC * t + CoeffsD) * _twoPI;
            var cosine = new Vector3(Mathf.Cos(phase.x), Mathf.Cos(phase.y), Mathf.Cos(phase.z));
            var colour = CoeffsA + new Vector3(CoeffsB.x * cosine.x, CoeffsB.y * cosine.y, CoeffsB.z * cosine.z);
            return new Color(colour.x, colour.y, colour.z);
        }

        /// <summary>
        /// Each match is one or more bracketed runs of digits, '-' and '.', separated by single
        /// optional spaces. Group 3 collects one capture per number.
        /// </summary>
        static Regex matrixParser = new Regex(@"((\[(([0-9-\.]+) ?)+)\])+", RegexOptions.Compiled);

        public static Boolean ParseConfigFromClipboard(out Vector4 row0, out Vector4 row1, out Vector4 row2, out Vector4 row3)
        {
            row0 = Vector4.zero;
            row1 = Vector4.zero;
            row2 = Vector4.zero;
            row3 = Vector4.zero;
            var clipboard = GUIUtility.systemCopyBuffer;
            if (String.IsNullOrEmpty(clipboard))
            {
                return false;
            }

            Debug.Log(@"Parsing gradient values from '" + clipboard + @"' ...");
            var m = matrixParser.Matches(clipboard);
            // Anything other than exactly four matches, such as three rows, is rejected before any
            // parsing.
            if (m.Count != 4)
                return false;

            row0 = parseFromMatch(m[0].Groups[3]);
            row1 = parseFromMatch(m[1].Groups[3]);
            row2 = parseFromMatch(m[2].Groups[3]);
            row3 = parseFromMatch(m[3].Groups[3]);
            return true;
        }

        static Vector4 parseFromMatch(Group group)
        {
            // Only the first three numbers of each row are read. With fewer than three, or text
            // that is not a number, this throws. Parsing uses the invariant culture, as the regex
            // only lets '.' be the decimal point.
            var x = Single.Parse(group.Captures[0].Value, CultureInfo.InvariantCulture);
            var y = Single.Parse(group.Captures[1].Value, CultureInfo.InvariantCulture);
            var z = Single.Parse(group.Captures[2].Value, CultureInfo.InvariantCulture);
            return new Vector4(x, y, z);
        }

        public void TryParseConfigFromClipboard()
        {
            Vector4 r0, r1, r2, r3;
            if (ParseConfigFromClipboard(out r0, out r1, out r2, out r3))
            {
                // The rows are a, b, c and d, and the columns are red, green and blue. For
                // example, "[0.5 0.5 0.5] [0.5 0.5 0.5] [1 1 1] [0 0.33 0.67]" gives CoeffGreen =
                // (0.5, 0.5, 1, 0.33). The fields are set only after all four rows parse, so a
                // parse exception leaves them unchanged.
                CoeffRed = new Vector4(r0.x, r1.x, r2.x, r3.x);
                CoeffGreen = new Vector4(r0.y, r1.y, r2.y, r3.y);
                CoeffBlue = new Vector4(r0.z, r1.z, r2.z, r3.z);
            }
        }
    }
}
