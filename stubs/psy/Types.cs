// Stand-in for the psy engine's small types (AppType, Gesture, WEffect, WEffectsFactory).
using System;
using System.Collections.Generic;

namespace psy
{
    public enum AppType
    {
        Live
    }

    public enum Gesture
    {
        SwipeLeft,
        SwipeRight
    }

    // a stand-in effect holds no native filter or running state: Reset and Dispose have nothing to do
    public class WEffect : IDisposable
    {
        public void Reset()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class WEffectsFactory
    {
        public static List<string> GetLiveEffectNames()
        {
            // in the order the control panel selects them: 0 none, 2 gray scale, 3 sepia
            return new List<string> { "No Effect", "Transparent", "Black and White", "Sepia" };
        }

        public static WEffect CreateEffect(string name)
        {
            return new WEffect();
        }

        public static WEffect CreateTransparentEffect(string name, float opacity)
        {
            return new WEffect();
        }
    }
}
