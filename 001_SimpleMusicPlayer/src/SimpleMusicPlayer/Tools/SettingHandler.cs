using System;
using Xamarin.Forms;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Setting handler. Deals with where to store the settings values.
    /// </summary>
    /// <remarks>Singleton class</remarks>
    public class SettingHandler
    {
        /// <summary>
        /// Volatile so the double-checked lock in Instance never hands out a partly built object.
        /// </summary>
        private static volatile SettingHandler instance;
        private static readonly object syncLock = new object();

        //Keys to regognize settings when loaded
        public const string playlistKey = "playlist";
        public const string ScrollToCurrentKey = "scroll_to_current";
        public const string AnimateScrollKey = "animate_scroll";

        /// <summary>
        /// If true, MainPage will scroll down to the currently playing song
        /// </summary>
        public bool ScrollToCurrent {
            get {
                // The stored value is read only on first access; later reads return the cached
                // field.
                if (scrollToSettingFound == false) {
                    scrollToSettingFound = true;
                   
                    try {
                        // A missing key throws ArgumentException, which is used here as the "not
                        // yet stored" signal.
                        _scrollToCurrentSetting = GetBoolSetting (ScrollToCurrentKey);
                    } catch (ArgumentException) {
                        // First run stores "true" and keeps the field default of true, so the
                        // default and stored value agree.
                        SaveSettingValue (ScrollToCurrentKey, "true");
                    }
                }

                return _scrollToCurrentSetting;
            }
            set { 
                _scrollToCurrentSetting = value;
                // Field and store are updated together so the cache never differs from the stored
                // value.
                SaveBoolSetting (ScrollToCurrentKey, value);
            }
        }

        /// <summary>
        /// If true, MainPage will animate the scrolling if the scroll is done, down to current playing song.
        /// </summary>
        public bool AnimateScroll {
            get {
                if (animateSettingFound == false) {
                    animateSettingFound = true;

                    try {
                        // Same first-read caching and default-writing as ScrollToCurrent.
                        _animateScrollSetting = GetBoolSetting (AnimateScrollKey);
                    } catch (ArgumentException) {
                        SaveSettingValue (AnimateScrollKey, "true");
                    }
                           
                }
                return _animateScrollSetting;
            }
            set { 
                _animateScrollSetting = value;
                SaveBoolSetting (AnimateScrollKey, value);
            }
        }

        bool _scrollToCurrentSetting = true;
        bool _animateScrollSetting = true;
        bool scrollToSettingFound = false;
        bool animateSettingFound = false;

        /// <summary>
        /// WARNING: Make instance of SettingHandler through Instance 
        /// </summary>
        SettingHandler ()
        {
        }

        public string GetSettingValue (string key)
        {
            if (Application.Current.Properties.ContainsKey (key)) {
                // A value stored under the key that is not a string comes back as null, the same
                // as a missing key.
                return Application.Current.Properties [key] as string;
            } 
            return null;
        }


        /// <summary>
        /// Save the setting directly in Application.Properties
        /// </summary>
        /// <param name="key">key given by this handler's key values.</param>
        /// <param name="value">Value.</param>
        public void SaveSettingValue (string key, string value)
        {
            // Writes into the in-memory properties only; persisting them to disk is left to the
            // platform.
            Application.Current.Properties [key] = value;
        }

        /// <summary>
        /// Gets the boolean setting.
        /// </summary>
        /// <returns><c>true</c>, if bool setting was gotten, <c>false</c> otherwise.</returns>
        /// <param name="settingKey">Setting key.</param>
        public bool GetBoolSetting (string settingKey)
        {
            string setting = GetSettingValue (settingKey);
            if(setting == null)
            {
                // Absence is reported by exception so callers can tell "not stored" apart from
                // "false".
                throw new ArgumentException("Setting not found: " + settingKey);
            }

            // Only the exact lowercase "true" is true; any other stored text reads as false.
            if (setting != null && setting.Equals ("true")) {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Set the boolean.
        /// </summary>
        /// <param name="settingKey">Setting key.</param>
        /// <param name="value">If set to <c>true</c> value.</param>
        public void SaveBoolSetting (string settingKey, bool value)
        {
            if (value) {
                SaveSettingValue (settingKey, "true");
            } else {
                SaveSettingValue (settingKey, "false");
            }
        
        }

        /// <summary>
        /// Singleton 
        /// </summary>
        public static SettingHandler Instance {
            get {
                if (instance == null) {
                    lock (syncLock) {
                        if (instance == null) {
                            instance = new SettingHandler ();
                        }
                    }
                }

                return instance;
            }
        }
    }
}
