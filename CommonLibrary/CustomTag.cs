/*
 * Packs camera analytics attributes into 64-bit custom tags and unpacks them, with one class per
 * object kind: person, vehicle, face and licence plate. Each class holds its attributes as ulong
 * fields plus a static mask and shift for each field. GetUInt64 shifts each field into place and
 * ORs them together; SetUInt64 shifts each one back down and masks it. Fields are laid out from
 * the most significant bit down: a 4-bit version at shift 60, a 12-bit likelihood at shift 48,
 * then the kind's own fields. The Get...Idx helpers turn metadata strings into these small
 * indices, with 0 for anything unrecognised.
 */
using System;

namespace CommonLibrary
{
    /// <summary>
    /// The bit numbers in the layout below count from the most significant bit: bits 0 to 3 sit at
    /// shift 60, so Gender, listed at 16 to 19, sits at shift 44, and Bag, listed at 42 to 43, sits
    /// at shift 20.
    /// </summary>
    public class person_v1
    {
        // 64 bit
        //    0 ~ 3  Version
        //    4 ~ 15 Likelihood * 10 idx
        //    16 ~ 19 Gender idx (0 : X, 1 : Female, 2 : Male)
        //    20 ~ 23 UpColor1 idx
        //    24 ~ 27 UpColor2 idx
        //    28 ~ 31 LowColor1 idx
        //    32 ~ 35 LowColor2 idx
        //    36 ~ 37 UpLen idx (0 : X, 1 : Long, 2 : Short)
        //    38 ~ 39 LowLen idx (0 : X, 1 : Long, 2 : Short)
        //    40 ~ 41 Hat idx (0 : X, 1 : Yes, 2 : No)
        //    42 ~ 43 Bag idx (0 : X, 1 : Yes)
        //    44 ~ 63 reseverved
        //
        // Color : Black, Gray , White , Red, Orange , Yellow , Green , Blue , Purple


        public ulong Version;  // 4 bit (0 ~ 15)
        /// <summary>
        /// Likelihood times 10, truncated; the 12-bit field holds up to 4095.
        /// </summary>
        public ulong Likelihood = 0;  // 12 bit
        public ulong Gender = 0;  // 4 bit . Gender idx (0 : X, 1 : Female, 2 : Male)
        /// <summary>
        /// Colour fields hold the GetColorIdx indices 0 to 9 within 4 bits.
        /// </summary>
        public ulong UpColor1 = 0;  // 4 bit
        public ulong UpColor2 = 0;  // 4 bit
        public ulong LowColor1 = 0;  // 4 bit
        public ulong LowColor2 = 0;  // 4 bit
        /// <summary>
        /// Each 2-bit field holds 0 to 3; the parser stores only 1 or 2 in them.
        /// </summary>
        public ulong UpLen = 0;  // 2 bit
        public ulong LowLen = 0;  // 2 bit
        public ulong Hat = 0;  // 2 bit
        public ulong Bag = 0;  // 2 bit
        // 44 ~ 63  p Reserved area to make 64 bit

        static readonly ulong Version_bitMask = 0xF;
        /// <summary>
        /// Positions step down from 64, each being the previous field's start minus this field's
        /// width: 64 minus 4 gives 60 for the version, and 60 minus 12 gives 48 for the likelihood.
        /// </summary>
        static readonly int Version_bitposition = (64 - 4);
        //
        static readonly ulong Likelihood_bitMask = 0xFFF;
        static readonly int Likelihood_bitposition = (60 - 12);
        //
        static readonly ulong Gender_bitMask = 0xF;
        static readonly int Gender_bitposition = (48 - 4);
        //
        static readonly ulong UpColor1_bitMask = 0xF;
        static readonly int UpColor1_bitposition = (44 - 4);
        //
        static readonly ulong UpColor2_bitMask = 0xF;
        static readonly int UpColor2_bitposition = 40 - 4;
        //
        static readonly ulong LowColor1_bitMask = 0xF;
        static readonly int LowColor1_bitposition = 36 - 4;
        //
        static readonly ulong LowColor2_bitMask = 0xF;
        static readonly int LowColor2_bitposition = 32 - 4;
        //
        static readonly ulong UpLen_bitMask = 0x3;
        static readonly int UpLen_bitposition = 28 - 2;
        //
        static readonly ulong LowLen_bitMask = 0x3;
        static readonly int LowLen_bitposition = 26 - 2;
        //
        static readonly ulong Hat_bitMask = 0x3;
        static readonly int Hat_bitposition = 24 - 2;
        //
        static readonly ulong Bag_bitMask = 0x3;
        /// <summary>
        /// Bag ends at shift 20, so the low 20 bits stay zero.
        /// </summary>
        static readonly int Bag_bitposition = 22 - 2;



        /// <summary>
        /// The version nibble is always written as 1, and the Version field is not read. Fields are
        /// shifted without masking, so each must stay within its width or it spills into the field
        /// above. For example, Likelihood 9, Gender 2 (Male) and UpColor1 1 (Black) give
        /// 0x1009210000000000.
        /// </summary>
        public ulong GetUInt64()
        {
            // Fields are ORed in with shifts.
            ulong retVal = 0;
            // VERSION
            ulong bits = (ulong)1 << Version_bitposition;
            retVal = retVal | bits;
            // Likelihood
            bits = Likelihood << Likelihood_bitposition;
            retVal = retVal | bits;
            // Gender
            bits = Gender << Gender_bitposition;
            retVal = retVal | bits;
            // UpColor1
            bits = UpColor1 << UpColor1_bitposition;
            retVal = retVal | bits;
            // UpColor2
            bits = UpColor2 << UpColor2_bitposition;
            retVal = retVal | bits;
            // LowColor1
            bits = LowColor1 << LowColor1_bitposition;
            retVal = retVal | bits;
            // LowColor2
            bits = LowColor2 << LowColor2_bitposition;
            retVal = retVal | bits;
            // UpLen
            bits = UpLen << UpLen_bitposition;
            retVal = retVal | bits;
            // LowLen
            bits = LowLen << LowLen_bitposition;
            retVal = retVal | bits;
            // Hat
            bits = Hat << Hat_bitposition;
            retVal = retVal | bits;
            // Bag
            bits = Bag << Bag_bitposition;
            retVal = retVal | bits;

            return retVal;
        }
        /// <summary>
        /// Reverses GetUInt64 by shifting each field down to bit 0 and masking off everything above
        /// its width. For example, 0x1009210000000000 yields Version 1, Likelihood 9, Gender 2 and
        /// UpColor1 1. Every field is overwritten, Version included.
        /// </summary>
        public void SetUInt64(ulong customTag)
        {
            ulong maskTmp = 0;
            // Version
            maskTmp = (customTag >> Version_bitposition);
            Version = maskTmp & Version_bitMask;
            // Likelihood
            maskTmp = (customTag >> Likelihood_bitposition);
            Likelihood = maskTmp & Likelihood_bitMask;
            // Gender
            maskTmp = (customTag >> Gender_bitposition);
            Gender = maskTmp & Gender_bitMask;
            // UpColor1
            maskTmp = (customTag >> UpColor1_bitposition);
            UpColor1 = maskTmp & UpColor1_bitMask;
            // UpColor2
            maskTmp = (customTag >> UpColor2_bitposition);
            UpColor2 = maskTmp & UpColor2_bitMask;
            // LowColor1
            maskTmp = (customTag >> LowColor1_bitposition);
            LowColor1 = maskTmp & LowColor1_bitMask;
            // LowColor2
            maskTmp = (customTag >> LowColor2_bitposition);
            LowColor2 = maskTmp & LowColor2_bitMask;
            // UpLen
            maskTmp = (customTag >> UpLen_bitposition);
            UpLen = maskTmp & UpLen_bitMask;
            // LowLen
            maskTmp = (customTag >> LowLen_bitposition);
            LowLen = maskTmp & LowLen_bitMask;
            // Hat
            maskTmp = (customTag >> Hat_bitposition);
            Hat = maskTmp & Hat_bitMask;
            // Bag
            maskTmp = (customTag >> Bag_bitposition);
            Bag = maskTmp & Bag_bitMask;

        }


        /// <summary>
        /// Matching is exact and case-sensitive; any other text, including null, gives 0.
        /// </summary>
        public ulong GetGenderIdx(string gender)
        {
            // Gender : "Female", "Male"
            if (gender == "Female")
            {
                return 1;
            }
            else if (gender == "Male")
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Indices 1 to 9 follow the colour list above and fit the 4-bit colour fields; unknown
        /// names give 0.
        /// </summary>
        public ulong GetColorIdx(string color)
        {
            // Color : Black, Gray , White , Red, Orange , Yellow , Green , Blue , Purple
            if (color == "Black")
            {
                return 1;
            }
            else if (color == "Gray")
            {
                return 2;
            }
            else if (color == "White")
            {
                return 3;
            }
            else if (color == "Red")
            {
                return 4;
            }
            else if (color == "Orange")
            {
                return 5;
            }
            else if (color == "Yellow")
            {
                return 6;
            }
            else if (color == "Green")
            {
                return 7;
            }
            else if (color == "Blue")
            {
                return 8;
            }
            else if (color == "Purple")
            {
                return 9;
            }
            return 0;
        }

        /// <summary>
        /// Long is 1 and Short is 2, which fits the 2-bit length fields; anything else is 0.
        /// </summary>
        public ulong GetLengthIdx(string len)
        {
            // Length : Short, Long
            if (len == "Long")
            {
                return 1;
            }
            else if (len == "Short")
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// A copy whose fields no later SetUInt64 on this instance changes.
        /// </summary>
        public person_v1 Copy()
        {
            return (person_v1)MemberwiseClone();
        }

        // Decoded flags, by the index comments above: 1 and 2 are the two known values of a field.
        public bool isMale => Gender == 2;
        public bool isFemale => Gender == 1;
        public bool isUpLong => UpLen == 1;
        public bool isUpShort => UpLen == 2;
        public bool isLowLong => LowLen == 1;
        public bool isLowShort => LowLen == 2;
        public bool isHat => Hat == 1;
        public bool isNoHat => Hat == 2;
        public bool isBag => Bag == 1;
        public bool isNoBag => Bag == 2;

        // A garment has a colour when either of its two colour fields holds that colour's index.
        public bool isUpBlack => HasColor(UpColor1, UpColor2, "Black");
        public bool isUpGray => HasColor(UpColor1, UpColor2, "Gray");
        public bool isUpWhite => HasColor(UpColor1, UpColor2, "White");
        public bool isUpRed => HasColor(UpColor1, UpColor2, "Red");
        public bool isUpOrange => HasColor(UpColor1, UpColor2, "Orange");
        public bool isUpYellow => HasColor(UpColor1, UpColor2, "Yellow");
        public bool isUpGreen => HasColor(UpColor1, UpColor2, "Green");
        public bool isUpBlue => HasColor(UpColor1, UpColor2, "Blue");
        public bool isUpPurple => HasColor(UpColor1, UpColor2, "Purple");
        public bool isLowBlack => HasColor(LowColor1, LowColor2, "Black");
        public bool isLowGray => HasColor(LowColor1, LowColor2, "Gray");
        public bool isLowWhite => HasColor(LowColor1, LowColor2, "White");
        public bool isLowRed => HasColor(LowColor1, LowColor2, "Red");
        public bool isLowOrange => HasColor(LowColor1, LowColor2, "Orange");
        public bool isLowYellow => HasColor(LowColor1, LowColor2, "Yellow");
        public bool isLowGreen => HasColor(LowColor1, LowColor2, "Green");
        public bool isLowBlue => HasColor(LowColor1, LowColor2, "Blue");
        public bool isLowPurple => HasColor(LowColor1, LowColor2, "Purple");

        /// <summary>
        /// Looks up the colour's index and compares it with both slots; known colours map to 1..9,
        /// so an unset slot of 0 never matches.
        /// </summary>
        private bool HasColor(ulong color1, ulong color2, string color)
        {
            return color1 == GetColorIdx(color) || color2 == GetColorIdx(color);
        }
    }


    /// <summary>
    /// Uses the same top-down numbering as person_v1: Type at shift 44, Color1 at 40 and Color2 at
    /// 36, with the low 36 bits left zero.
    /// </summary>
    public class vehicle_v1
    {
        // 64 bit
        //    0 ~ 3 Version
        //    4 ~ 15 Likelihood
        //    16 ~ 19 Type
        //    20 ~ 23 Color1
        //    24 ~ 27 Color2
        //    28 ~ 63 reseverved

        // Type : Car, Bus, Truck, Bicycle, Motorcycle
        // Color : Black, Gray , White , Red, Orange , Yellow , Green , Blue , Purple


        public ulong Version;  // 4 bit (0 ~ 15)
        public ulong Likelihood = 0;  // 12 bit
        public ulong Type = 0;  // 4 bit
        public ulong Color1 = 0;  // 4 bit
        public ulong Color2 = 0;  // 4 bit

        // 28 ~ 63  p Reserved area to make 64 bit


        static readonly ulong Version_bitMask = 0xF;
        static readonly int Version_bitposition = (64 - 4);
        //
        static readonly ulong Likelihood_bitMask = 0xFFF;
        static readonly int Likelihood_bitposition = (60 - 12);
        //
        static readonly ulong Type_bitMask = 0xF;
        static readonly int Type_bitposition = (48 - 4);
        //
        static readonly ulong Color1_bitMask = 0xF;
        static readonly int Color1_bitposition = (44 - 4);
        //
        static readonly ulong Color2_bitMask = 0xF;
        static readonly int Color2_bitposition = 40 - 4;
        //
        public ulong GetUInt64()
        {
            // As in person_v1, the version nibble is always 1 and the unmasked fields must fit
            // their widths. For example, Likelihood 8, Type 1 (Car) and Color1 3 (White) give
            // 0x1008130000000000.
            ulong retVal = 0;
            // VERSION
            ulong bits = (ulong)1 << Version_bitposition;
            retVal = retVal | bits;
            // Likelihood
            bits = Likelihood << Likelihood_bitposition;
            retVal = retVal | bits;
            // Type 4bit
            bits = Type << Type_bitposition;
            retVal = retVal | bits;
            // Color1 4bit
            bits = Color1 << Color1_bitposition;
            retVal = retVal | bits;
            // Color2 4bit
            bits = Color2 << Color2_bitposition;
            retVal = retVal | bits;

            return retVal;
        }
        /// <summary>
        /// Shifts each field down and masks it to its width, the inverse of GetUInt64.
        /// </summary>
        public void SetUInt64(ulong customTag)
        {
            // Version
            ulong maskTmp = (customTag >> Version_bitposition);
            Version = maskTmp & Version_bitMask;
            // Likelihood
            maskTmp = (customTag >> Likelihood_bitposition);
            Likelihood = maskTmp & Likelihood_bitMask;
            // Type
            maskTmp = (customTag >> Type_bitposition);
            Type = maskTmp & Type_bitMask;
            // Color1
            maskTmp = (customTag >> Color1_bitposition);
            Color1 = maskTmp & Color1_bitMask;
            // Color2
            maskTmp = (customTag >> Color2_bitposition);
            Color2 = maskTmp & Color2_bitMask;
        }

        /// <summary>
        /// Motorcycle is 4 and Bicycle is 5, the reverse of their order in the list above; unknown
        /// types give 0.
        /// </summary>
        public ulong GetVehicleTypeIdx(string vehicleType)
        {
            // Type : Car, Bus, Truck, Bicycle, Motorcycle
            if (vehicleType == "Car")
            {
                return 1;
            }
            else if (vehicleType  == "Bus")
            {
                return 2;
            }
            else if (vehicleType == "Truck")
            {
                return 3;
            }
            else if (vehicleType == "Motorcycle")
            {
                return 4;
            }
            else if (vehicleType == "Bicycle")
            {
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same indices as person_v1.GetColorIdx, so both classes decode colours alike.
        /// </summary>
        public ulong GetColorIdx(string color)
        {
            // Color : Black, Gray , White , Red, Orange , Yellow , Green , Blue , Purple
            if (color == "Black")
            {
                return 1;
            }
            else if (color == "Gray")
            {
                return 2;
            }
            else if (color == "White")
            {
                return 3;
            }
            else if (color == "Red")
            {
                return 4;
            }
            else if (color == "Orange")
            {
                return 5;
            }
            else if (color == "Yellow")
            {
                return 6;
            }
            else if (color == "Green")
            {
                return 7;
            }
            else if (color == "Blue")
            {
                return 8;
            }
            else if (color == "Purple")
            {
                return 9;
            }
            return 0;
        }
    }

    /// <summary>
    /// Gender sits at shift 44, Age at 40, Hat at 38 and Glass at 36, counting down from the
    /// version nibble as in person_v1; the low 36 bits stay zero.
    /// </summary>
    public class face_v1
    {
        // 64 bit
        //    0 ~ 3 Version
        //    4 ~ 15 Likelihood
        //    16 ~ 19 Gender
        //    20 ~ 23 Age
        //    24 ~ 25 Hat
        //    26 ~ 27 Glass
        //    28 ~ 63 reseverved

        // Gender : Male, Female
        // Age : Young, Adult, Middle, Senior
        // Accessory (Wear / NotWear) : Hat (Accessory.Hat.Wear), Glass (Accessory.Opticals.Wear)


        public ulong Version;  // 4 bit (0 ~ 15)
        public ulong Likelihood = 0;  // 12 bit
        public ulong Gender = 0;  // 4 bit
        public ulong Age = 0;  // 4 bit 
        public ulong Hat = 0;  // 2 bit 
        public ulong Glass = 0;  // 2 bit 
        // 28 ~ 63  p Reserved area to make 64 bit

        static ulong Version_bitMask = 0xF;
        static int Version_bitposition = (64 - 4);
        //
        static ulong Likelihood_bitMask = 0xFFF;
        static int Likelihood_bitposition = (60 - 12);
        //
        static readonly ulong Gender_bitMask = 0xF;
        static readonly int Gender_bitposition = (48 - 4);
        //
        static readonly ulong Age_bitMask = 0xF;
        static readonly int Age_bitposition = (44 - 4);
        //
        static readonly ulong Hat_bitMask = 0x3;
        static readonly int Hat_bitposition = (40 - 2);
        //
        static readonly ulong Glass_bitMask = 0x3;
        static readonly int Glass_bitposition = (38 - 2);


        /// <summary>
        /// Writes version 1 and ORs in the unmasked fields. For example, Likelihood 9, Gender 1
        /// (Female), Age 2 (Adult), Hat 1 and Glass 2 give 0x1009126000000000.
        /// </summary>
        public ulong GetUInt64()
        {
            ulong retVal = 0;
            // VERSION
            ulong bits = (ulong)1 << Version_bitposition;
            retVal = retVal | bits;
            // Likelihood
            bits = Likelihood << Likelihood_bitposition;
            retVal = retVal | bits;
            // Gender
            bits = Gender << Gender_bitposition;
            retVal = retVal | bits;
            // Age
            bits = Age << Age_bitposition;
            retVal = retVal | bits;
            // Hat
            bits = Hat << Hat_bitposition;
            retVal = retVal | bits;
            // Glass
            bits = Glass << Glass_bitposition;
            retVal = retVal | bits;

            return retVal;
        }
        /// <summary>
        /// Shifts each field down and masks it; Hat and Glass share one hex digit, with Hat in its
        /// upper two bits and Glass in its lower two.
        /// </summary>
        public void SetUInt64(ulong customTag)
        {
            // Version
            ulong maskTmp = (customTag >> Version_bitposition);
            Version = maskTmp & Version_bitMask;
            // Likelihood
            maskTmp = (customTag >> Likelihood_bitposition);
            Likelihood = maskTmp & Likelihood_bitMask;
            // Gender
            maskTmp = (customTag >> Gender_bitposition);
            Gender = maskTmp & Gender_bitMask;
            // Age
            maskTmp = (customTag >> Age_bitposition);
            Age = maskTmp & Age_bitMask;
            // Hat
            maskTmp = (customTag >> Hat_bitposition);
            Hat = maskTmp & Hat_bitMask;
            // Glass
            maskTmp = (customTag >> Glass_bitposition);
            Glass = maskTmp & Glass_bitMask;
        }

        /// <summary>
        /// Same mapping as person_v1: Female is 1, Male is 2 and anything else is 0.
        /// </summary>
        public ulong GetGenderIdx(string gender)
        {
            //Gender : Male, Female
            if (gender == "Female")
            {
                return 1;
            }
            else if (gender == "Male")
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Young to Senior map to 1 to 4 in the listed order; any other text is 0.
        /// </summary>
        public ulong GetAgeIdx(string age)
        {
            // Age : Young, Adult, Middle, Senior
            if (age == "Young")
            {
                return 1;
            }
            else if (age == "Adult")
            {
                return 2;
            }
            else if (age == "Middle")
            {
                return 3;
            }
            else if (age == "Senior")
            {
                return 4;
            }
            return 0;
        }
    }

    /// <summary>
    /// Carries only the version nibble and the likelihood at shift 48; the low 48 bits stay zero.
    /// </summary>
    public class licenseplate_v1
    {
        // 64 bit
        //    0 ~ 3 Version
        //    4 ~ 15 Likelihood
        //    16 ~ 63 reseverved


        public ulong Version;  // 4 bit (0 ~ 15)
        public ulong Likelihood = 0;  // 12 bit

        // 16 ~ 63  p Reserved area to make 64 bit

        static ulong Version_bitMask = 0xF;
        static int Version_bitposition = (64 - 4);
        //
        static ulong Likelihood_bitMask = 0xFFF;
        static int Likelihood_bitposition = (60 - 12);


        /// <summary>
        /// For example, Likelihood 7 gives 0x1007000000000000.
        /// </summary>
        public ulong GetUInt64()
        {
            ulong retVal = 0;
            // VERSION
            ulong bits = (ulong)1 << Version_bitposition;
            retVal = retVal | bits;
            // Likelihood
            bits = Likelihood << Likelihood_bitposition;
            retVal = retVal | bits;

            return retVal;
        }

        /// <summary>
        /// Recovers the version and the likelihood; every lower bit is ignored.
        /// </summary>
        public void SetUInt64(ulong customTag)
        {
            // Version
            ulong maskTmp = (customTag >> Version_bitposition);
            Version = maskTmp & Version_bitMask;
            // Likelihood
            maskTmp = (customTag >> Likelihood_bitposition);
            Likelihood = maskTmp & Likelihood_bitMask;
        }
    }
}
