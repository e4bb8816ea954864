using System.Drawing;

namespace DRALEDEX.Properties
{
    /// <summary>The emoji pictures, embedded PNGs; blank placeholders stand where the art is missing.</summary>
    public static class emoji
    {
        public static Bitmap e_01_smile_2x { get { return Resources.Load("emoji.e_01_smile_2x"); } }
        public static Bitmap e_02_joy_2x { get { return Resources.Load("emoji.e_02_joy_2x"); } }
        public static Bitmap e_03_heart_eyes_2x { get { return Resources.Load("emoji.e_03_heart_eyes_2x"); } }
        public static Bitmap e_04_sweat_smile_2x { get { return Resources.Load("emoji.e_04_sweat_smile_2x"); } }
        public static Bitmap e_05_laughing_2x { get { return Resources.Load("emoji.e_05_laughing_2x"); } }
        public static Bitmap e_06_wink_2x { get { return Resources.Load("emoji.e_06_wink_2x"); } }
        public static Bitmap e_07_yum_2x { get { return Resources.Load("emoji.e_07_yum_2x"); } }
        public static Bitmap e_08_relieved_2x { get { return Resources.Load("emoji.e_08_relieved_2x"); } }
        public static Bitmap e_09_fearful_2x { get { return Resources.Load("emoji.e_09_fearful_2x"); } }
        public static Bitmap e_10_ohYeah_2x { get { return Resources.Load("emoji.e_10_ohYeah_2x"); } }
        public static Bitmap e_11_cold_sweat_2x { get { return Resources.Load("emoji.e_11_cold_sweat_2x"); } }
        public static Bitmap e_12_scream_2x { get { return Resources.Load("emoji.e_12_scream_2x"); } }
        public static Bitmap e_13_kissing_heart_2x { get { return Resources.Load("emoji.e_13_kissing_heart_2x"); } }
        public static Bitmap e_14_smirk_2x { get { return Resources.Load("emoji.e_14_smirk_2x"); } }
        public static Bitmap e_15_angry_2x { get { return Resources.Load("emoji.e_15_angry_2x"); } }
        public static Bitmap e_16_sweat_2x { get { return Resources.Load("emoji.e_16_sweat_2x"); } }
        public static Bitmap e_17_stuck_2x { get { return Resources.Load("emoji.e_17_stuck_2x"); } }
        public static Bitmap e_18_rage_2x { get { return Resources.Load("emoji.e_18_rage_2x"); } }
        public static Bitmap e_19_etriumph_2x { get { return Resources.Load("emoji.e_19_etriumph_2x"); } }
        public static Bitmap e_20_mask_2x { get { return Resources.Load("emoji.e_20_mask_2x"); } }
        public static Bitmap e_21_confounded_2x { get { return Resources.Load("emoji.e_21_confounded_2x"); } }
        public static Bitmap e_22_sunglasses_2x { get { return Resources.Load("emoji.e_22_sunglasses_2x"); } }
        public static Bitmap e_23_sob_2x { get { return Resources.Load("emoji.e_23_sob_2x"); } }
        public static Bitmap e_24_blush_2x { get { return Resources.Load("emoji.e_24_blush_2x"); } }
        public static Bitmap e_26_doubt_2x { get { return Resources.Load("emoji.e_26_doubt_2x"); } }
        public static Bitmap e_27_flushed_2x { get { return Resources.Load("emoji.e_27_flushed_2x"); } }
        public static Bitmap e_28_sleepy_2x { get { return Resources.Load("emoji.e_28_sleepy_2x"); } }
        public static Bitmap e_29_sleeping_2x { get { return Resources.Load("emoji.e_29_sleeping_2x"); } }
        public static Bitmap e_30_disappointed_relieved_2x { get { return Resources.Load("emoji.e_30_disappointed_relieved_2x"); } }
        public static Bitmap e_31_tire_2x { get { return Resources.Load("emoji.e_31_tire_2x"); } }
        public static Bitmap e_32_astonished_2x { get { return Resources.Load("emoji.e_32_astonished_2x"); } }
        public static Bitmap e_33_buttonNose_2x { get { return Resources.Load("emoji.e_33_buttonNose_2x"); } }
        public static Bitmap e_34_frowning_2x { get { return Resources.Load("emoji.e_34_frowning_2x"); } }
        public static Bitmap e_35_shutUp_2x { get { return Resources.Load("emoji.e_35_shutUp_2x"); } }
        public static Bitmap e_36_expressionless_2x { get { return Resources.Load("emoji.e_36_expressionless_2x"); } }
        public static Bitmap e_37_confused_2x { get { return Resources.Load("emoji.e_37_confused_2x"); } }
        public static Bitmap e_38_tired_face_2x { get { return Resources.Load("emoji.e_38_tired_face_2x"); } }
        public static Bitmap e_39_grin_2x { get { return Resources.Load("emoji.e_39_grin_2x"); } }
        public static Bitmap e_40_unamused_2x { get { return Resources.Load("emoji.e_40_unamused_2x"); } }
        public static Bitmap e_41_persevere_2x { get { return Resources.Load("emoji.e_41_persevere_2x"); } }
        public static Bitmap e_42_relaxed_2x { get { return Resources.Load("emoji.e_42_relaxed_2x"); } }
        public static Bitmap e_43_pensive_2x { get { return Resources.Load("emoji.e_43_pensive_2x"); } }
        public static Bitmap e_44_no_mouth_2x { get { return Resources.Load("emoji.e_44_no_mouth_2x"); } }
        public static Bitmap e_45_worried_2x { get { return Resources.Load("emoji.e_45_worried_2x"); } }
        public static Bitmap e_46_cry_2x { get { return Resources.Load("emoji.e_46_cry_2x"); } }
        public static Bitmap e_47_pill_2x { get { return Resources.Load("emoji.e_47_pill_2x"); } }
        public static Bitmap e_48_celebrate_2x { get { return Resources.Load("emoji.e_48_celebrate_2x"); } }
        public static Bitmap e_49_gift_2x { get { return Resources.Load("emoji.e_49_gift_2x"); } }
        public static Bitmap e_50_birthday_2x { get { return Resources.Load("emoji.e_50_birthday_2x"); } }
        public static Bitmap e_51_paray_2x { get { return Resources.Load("emoji.e_51_paray_2x"); } }
        public static Bitmap e_52_ok_hand_2x { get { return Resources.Load("emoji.e_52_ok_hand_2x"); } }
        public static Bitmap e_53_first_2x { get { return Resources.Load("emoji.e_53_first_2x"); } }
        public static Bitmap e_54_v_2x { get { return Resources.Load("emoji.e_54_v_2x"); } }
        public static Bitmap e_55_punch_2x { get { return Resources.Load("emoji.e_55_punch_2x"); } }
        public static Bitmap e_56_thumbsup_2x { get { return Resources.Load("emoji.e_56_thumbsup_2x"); } }
        public static Bitmap e_57_thumbsdown_2x { get { return Resources.Load("emoji.e_57_thumbsdown_2x"); } }
        public static Bitmap e_58_muscle_2x { get { return Resources.Load("emoji.e_58_muscle_2x"); } }
        public static Bitmap e_59_maleficeent_2x { get { return Resources.Load("emoji.e_59_maleficeent_2x"); } }
        public static Bitmap e_60_broken_heart_2x { get { return Resources.Load("emoji.e_60_broken_heart_2x"); } }
        public static Bitmap e_61_heart_2x { get { return Resources.Load("emoji.e_61_heart_2x"); } }
        public static Bitmap e_62_taxi_2x { get { return Resources.Load("emoji.e_62_taxi_2x"); } }
        public static Bitmap e_63_eyes_2x { get { return Resources.Load("emoji.e_63_eyes_2x"); } }
        public static Bitmap e_64_rose_2x { get { return Resources.Load("emoji.e_64_rose_2x"); } }
        public static Bitmap e_65_ghost_2x { get { return Resources.Load("emoji.e_65_ghost_2x"); } }
        public static Bitmap e_66_lip_2x { get { return Resources.Load("emoji.e_66_lip_2x"); } }
        public static Bitmap e_67_fireworks_2x { get { return Resources.Load("emoji.e_67_fireworks_2x"); } }
        public static Bitmap e_68_balloon_2x { get { return Resources.Load("emoji.e_68_balloon_2x"); } }
        public static Bitmap e_69_clasphands_2x { get { return Resources.Load("emoji.e_69_clasphands_2x"); } }
        public static Bitmap e_70_bye_2x { get { return Resources.Load("emoji.e_70_bye_2x"); } }
    }
}
