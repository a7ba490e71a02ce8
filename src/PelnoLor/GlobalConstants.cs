/*
 * Exposes fixed game settings and identifiers. Two keys are stored wrapped in carets, which their
 * properties strip on every read. ConfigVersion comes from PlayerPrefs and defaults to "0.0.1"
 * when unset. GenerateUniqueId maps a level and a side to an integer: 2 * level + 2 for "left" and
 * 2 * level + 1 for any other side. For example, level 3 gives 8 on the left and 7 otherwise.
 */
using UnityEngine;

namespace PelnoLor {
    public static class GlobalConstants {
        private static string Key = "^SECRET_KEY^";

        private static string HashAlgorithm = "^SHA256^";

        public static string SecretKey {
            get { return Key.Replace("^", string.Empty); }
        }

        public static string SecretAlgorithm {
            get { return HashAlgorithm.Replace("^", string.Empty); }
        }

        public static string ConfigVersion {
            get { return PlayerPrefs.GetString("ConfigVersion", "0.0.1"); }
        }

        public static int GenerateUniqueId(string side, int level) {
            return level * 2 - (side == "left" ? -2 : -1);
        }

        public const float DoctorOfferCooldown = 18000f;
        public const string FirstRoom = "general_medical_practice";
        public const string FirstDisease = "barfritis";
        public const string FirstMedicineQuality = "2";
        public const int AdCounter = 10;
        public const int CurrentMaxLevel = 170;

        public const int GameId = 113;
        public const string GameApiKey = "YOUR_GAME_API_KEY";
        public const string ConfigIP = "203.0.113.10";
        public const string ConfigURL = "http://config.example/assets/config/index.php";
        public const string GameKey = "khm";
    }
}
