/*
 * Encodes an unsigned pair, cdId and index, as a 16-character serial in four dash-separated
 * groups, and decodes it back with a validity check. Numbers are written in a private base-30
 * alphabet that never uses Y or Z, so Z can separate the three parts and Y can pad the result to
 * length. DecodeSerial strips the padding, reads the offset cdId and index parts, then re-encodes
 * them. It accepts the serial only on an exact match, which also checks the leading part derived
 * from the prime table.
 */
using System;
using System.Collections.Generic;

namespace GlobalCommon.Text
{
    public class SerialNumbers
    {
        private SerialNumbers() { }

        #region Base30

        /// <summary>
        /// Offset added to cdId before encoding; DecodeSerial subtracts it again.
        /// </summary>
        private static readonly uint idBase = 1000;
        /// <summary>
        /// Offset added to index before encoding; DecodeSerial subtracts it again.
        /// </summary>
        private static readonly uint idxBase = 2000;

        /// <summary>
        /// Multiplier table; EncodeSerial picks an entry with index % 50.
        /// </summary>
        private static readonly uint[] primes =	{55219,3001,12037,1741,5189,27581,8599,90053,32719,29063,
											    55229,53011,512041,51747,55197,527583,58609,590059,532749,529077,
											    55243,55313,12043,1753,5209,27611,8623,90067,32771,29101,
											    55249,3023,12049,1759,5227,27617,8627,90071,32779,29123,
                                                55259,8647,27673,5273,5237,1789,12107,12097,3061,3019,
                                                55291,27689,27653,5261,1801,1787,12101,3067,3049,55333,
                                                8663,90121,32801,29131,32783,8641,27631,1783,12071,55331,
                                                8669,90127,32803,29129,90089,8629,5233,1777,3041,29147,
                                                90107,32797,29137,32789,90073,27647,5231,12073,3037,29153,
                                                55337,3079,12109,1811,5279,27691,8677,90149,32831,29167
                                                };

        private static string Base30(uint val)
        {
            string retVal = string.Empty;
            uint m = val;
            while(m!=0)
            {
                uint remainder=m % 30;
                // The integer quotient carries on, while the remainder becomes the next digit to
                // the left.
                m=(uint)Math.Floor((decimal)(m / 30));
                char c;
                switch(remainder)
                {
                    case 0:
                        c='U';
                        break;
                    case 1:
                        c='V';
                        break;
                    default:
                        if (remainder<=9)
                            c = remainder.ToString()[0]; // 2-9
                        else
                        {
                            // skip I and O
                            c = (char)((remainder - 10) + 65);
                            switch(c)
                            {
                                case 'I':
                                    c='W';
                                    break;
                                case 'O':
                                    c='X';
                                    break;
                            }
                        }
                        break;
                }

                retVal = c + retVal;
            }

            if (retVal == string.Empty)
                retVal = "U";
            return retVal;
        }

        /// <summary>
        /// Inverse of Base30: walks from the last character and adds each digit value times 30
        /// raised to its distance from the end, so "V4A" gives 1*900 + 4*30 + 10 = 1030.
        /// </summary>
        private static uint UnBase30(string val)
        {
            uint retVal= 0;
            for (int idx = val.Length; idx >= 1; idx--)
            {
                uint power = (uint)Math.Floor(Math.Pow(30, val.Length - idx));

                uint n;
                if (val[idx - 1] >= '1' && val[idx - 1] <= '9')
                {
                    retVal += Convert.ToUInt32(val[idx - 1].ToString()) * power;
                    continue;
                }
                
                switch(val[idx-1])
                {
                    case 'U':   n=0; break;
                    case 'V':   n=1; break;
                    case 'W':   n=18; break;
                    case 'X':   n=24; break;
                    // Remaining letters A to T map to 10 to 29, matching Base30.
                    default:    n=((uint)(byte)val[idx-1] - 65) + 10; break;
                }
                retVal += n * power;
            }
            
            return retVal;
        }
        #endregion

        #region encoding and decoding
        /// <summary>
        /// Builds the low 16 bits of prime*cdId*index, then Z, then cdId+1000, then Z, then
        /// index+2000, all in base 30. Example: cdId 1, index 0 gives "U" + "Z" + "V3B" + "Z" +
        /// "26K" = "UZV3BZ26K", nine characters that are then padded with seven Y.
        /// </summary>
        public static string EncodeSerial(uint cdId, uint index)
        {
            uint prime = primes [ index % 50 ];
            // In the default unchecked context the uint product wraps, and the ushort cast keeps
            // only its low 16 bits, so the first part is at most five base-30 digits.
            uint firstVal = (ushort) ( prime * cdId * index );

            string retVal = Base30(firstVal) + "Z" + Base30(cdId + idBase) + "Z" + Base30(index + idxBase) ;

            // Y is never a base-30 digit, so DecodeSerial can simply delete it. Insertion restarts
            // at position 3 once it would pass the end of the string.
            int insertIndex=3;
            while(retVal.Length < 16)
            {
                if (insertIndex > retVal.Length-1)
                    insertIndex=3;
                retVal=retVal.Insert(insertIndex, "Y");
                insertIndex+=4;
            }

            // Padding can only lengthen the string, so parts that are already longer than 16
            // characters make the call throw.
            if (retVal.Length > 16)
                throw new Exception("EncodeSerial result too long");

            retVal = retVal.Substring(0, 4) + "-" + retVal.Substring(4, 4) + "-" + retVal.Substring(8, 4) + "-" + retVal.Substring(12, 4);

            return retVal;
        }

        /// <summary>
        /// Returns true only when the values read from the serial re-encode to the same text,
        /// compared upper-case with or without dashes. The leading check part is never decoded; the
        /// re-encode comparison verifies it.
        /// </summary>
        public static bool DecodeSerial(string serial, out uint cdId, out uint index)
        {
            cdId = 0;
            index = 0;
            
            bool retVal = false;
            try
            {
                string s = serial.Trim().ToUpper().Replace("Y", "");
                s = s.Replace("-", "");
                int indexOf = s.IndexOf('Z');
                // A position greater than zero requires a non-empty check part before the first Z.
                if (indexOf > 0)
                {
                    string s1 = s.Substring(0, indexOf);
                    s = s.Remove(0, indexOf + 1);
                    indexOf = s.IndexOf('Z');
                    if (indexOf > 0)
                    {
                        string s2 = s.Substring(0, indexOf);
                        string s3 = s.Substring(indexOf+1, s.Length-(indexOf+1));

                        cdId = UnBase30(s2);
                        index = UnBase30(s3);
                        // Both parts must exceed their offsets, so a cdId or index of zero is
                        // never accepted.
                        if (cdId > idBase && index > idxBase)
                        {
                            cdId -= idBase;
                            index -= idxBase;

                            string reEncoded = EncodeSerial(cdId, index);
                            retVal = reEncoded == serial.ToUpper() || reEncoded.Replace("-", "") == serial.ToUpper();
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as a null serial or a re-encode that throws, yields false.
                // cdId and index may still hold values decoded before the failure.
                retVal = false;
            }

            return retVal;
        }
        #endregion
    }
}
