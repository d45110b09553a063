/*
 * Field attribute that records which platforms a field applies to. isAvailable matches the running
 * player platform against those flags.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class PlatformFieldAttribute : Attribute
{
    public PlatformFlags platforms;

    public bool isAvailable
    {
        get
        {
            PlatformFlags current = PlatformFlags.none;
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    current = PlatformFlags.Windows;
                    break;
                case RuntimePlatform.LinuxPlayer:
                    current = PlatformFlags.Linux;
                    break;
                case RuntimePlatform.OSXPlayer:
                    current = PlatformFlags.Mac;
                    break;
                case RuntimePlatform.XboxOne:
                    current = PlatformFlags.XBOX;
                    break;
                case RuntimePlatform.PS4:
                    current = PlatformFlags.PS;
                    break;
            }

            // Platforms not listed, such as the editor, leave current at none and count as
            // available. Example: platforms Windows|Mac on a Linux player gives false.
            if (current == PlatformFlags.none)
                return true;

            return (platforms & current) != 0;
        }
    }

    public PlatformFieldAttribute(PlatformFlags platforms)
    {
        this.platforms = platforms;
    }
}
