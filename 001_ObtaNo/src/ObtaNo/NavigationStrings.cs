/*
 * Gives each of the six navigation command names one shared spelling, as string constants for
 * back, the four directions and activate.
 */
namespace ObtaNo
{
    using UnityEngine;
    /// <summary>
    /// Navigation command strings
    /// </summary>
    public class NavigationStrings
    {
        public const string BACK = "back";
        public const string DOWN = "down";
        public const string UP = "up";
        public const string RIGHT = "right";
        public const string LEFT = "left";
        public const string ACTIVATE = "activate";
    }
}
