using System;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// Used by the IL2CPP compiler (Unity) to preserve methods that would be otherwise stripped out
    /// </summary>
    public class UmbraPreserveAttribute : Attribute
    {
    }
}
