/*
 * Marker attribute with no members; applying it carries no data.
 */
using System;

namespace WelreLio.Common
{
    public class UmbraPreserveAttribute : Attribute
    {
    }
}
