/*
 * Enumerates gender values, with Unknown as the default zero value.
 */
namespace GoogleMobileAds.Api
{
    using GoogleMobileAds.Common;
    using UnityEngine;

    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
