/*
 * Maps asset bundle names to CRC strings read from a per-platform manifest, then builds bundle
 * paths of the form folder/name/name.resolution.platform.crc.unity3d. The static constructor loads
 * the map, so GetAssetBundleFileName can look up a CRC by name. Promo bundles use a separate
 * folder and a fixed CRC of zero.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public static class AssetBundleUtility
{
    public const string ASSET_BUNDLE_FOLDER_NAME = "bundles-2";
    public const string PROMO_BUNDLE_VERSION = "1";
    public const int PROMO_BUNDLE_VERSION_INT = 1;
    public const string ASSET_BUNDLE_FOLDER_NAME_PROMOS_ROOT = "promos-2";
    public const string ASSET_BUNDLE_FOLDER_NAME_PROMOS = "promos-2/1"; // + PROMO_BUNDLE_VERSION;
    
    // key = bundle name string
    // value = crc string
    private static Dictionary<string, string> _assetBundleMap;

    // StaticConstructor.
    static AssetBundleUtility()
    {
        // Runs once, before the class is first used, so the map exists before any lookup.
        ReadLocalManifest();
    }

    private static string Filename { get { return string.Format("{0}/Resources/assetBundleManifest.{1}.txt", Application.dataPath, HelperMethods.Platform); } }


    public static void ReadLocalManifest()
    {
        _assetBundleMap = new Dictionary<string, string>();
        string contents = null;

        // In play mode the manifest is loaded as a Resources text asset; otherwise it is read from
        // disk under the project's data path.
        if (Application.isPlaying)
        {
            string resourceName = string.Format("assetBundleManifest.{0}", HelperMethods.Platform);
            TextAsset text = Resources.Load<TextAsset>(resourceName);
            if (text != null)
            {
                contents = text.text;
            }
            else
            {
                // With no manifest in Resources the map stays empty, and every lookup falls back
                // to the error CRC.
                return;
            }
        }
        else
        {
            contents = File.ReadAllText(Filename);
        }

        // Each match is a run of word characters, and the dots and line breaks between runs are
        // skipped. "lobby.Android.123" yields lobby, Android and 123, taken three at a time as
        // name, platform and CRC.
        MatchCollection matches = Regex.Matches(contents, @"(\w+)(?:[\.\n\r]*)");

        int matchIndex = 0;
        string[] matchedData = new string[3];

        foreach (Match m in matches)
        {
            matchedData[matchIndex] = m.Groups[1].Value;
            matchIndex++;

            // NOTE: These have to be in this order in the manifest file.
            if (matchIndex == 3)
            {
                matchIndex = 0;

                string assetBundleKey = null; // = -out-[0] + platform[1]

                if (Application.isPlaying)
                {
                    assetBundleKey = matchedData[0]; // asset-bundle-name; Note: platform suffix is removed for the bundles in /Resources
                }
                else
                {
                    assetBundleKey = string.Format("{0}.{1}", matchedData[0], matchedData[1]); //  asset-bundle-name.platform
                }

                string crcValue = matchedData[2];

                // A repeated key makes Add throw, which ends the read with the map only partly
                // filled.
                _assetBundleMap.Add(assetBundleKey, crcValue);
            }

        }
    }

    public static string GetAssetBundleFileName(string bundleName)
    {
        string crc = null;
        if (_assetBundleMap == null || !_assetBundleMap.TryGetValue(bundleName, out crc))
        {
            FC.Debug.LogWarningFormat("AssetBundleUtility.GetAssetBundleFileName: '{0}' not found in bundle manifest. If running without asset bundles, this is acceptable.", bundleName);
            // Temporary for local asset bundles
            crc = "CrcError";
        }

        return GetAssetBundleFileName(bundleName, crc, HelperMethods.Platform);
    }

    public static string GetAssetBundleFileName(string bundleName, string crc, string platform, bool isPromo = false, string resolution = "2x")
    {
        if (isPromo)
        {
            crc = "0";
        }

        // For bundle lobby, crc 123, platform Android and the default resolution, this gives
        // bundles-2/lobby/lobby.2x.Android.123.unity3d.
        return string.Format("{0}/{1}/{1}.{2}.{3}.{4}.unity3d", isPromo ? ASSET_BUNDLE_FOLDER_NAME_PROMOS : ASSET_BUNDLE_FOLDER_NAME, bundleName, resolution, platform, crc);
    }

    // NOTE: This function returns the folder only
    public static string GetAssetBundleFolder(string bundleName, bool isPromo = false)
    {
        return string.Format("{0}/{1}", isPromo ? ASSET_BUNDLE_FOLDER_NAME_PROMOS : ASSET_BUNDLE_FOLDER_NAME, bundleName);
    }
}
