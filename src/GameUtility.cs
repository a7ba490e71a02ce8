/*
 * Holds shared game helpers: doctor purchase costs, hard-currency prices for skipping remaining
 * time, mesh selection, JSON checks, connectivity checks and user id generation. The cost and
 * price methods are pure arithmetic. The price also reads the tutorial state and a per-modifier
 * exponent from Constants. Random numbers for ids and other callers come from one shared
 * generator.
 */
using System;
using System.Diagnostics;
using CodeStage.AntiCheat.ObscuredTypes;
using PelnoLor;
using PelnoLor.Prototype;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

// ReSharper disable once CheckNamespace
public static class GameUtility {
    /// <summary>
    /// Each member's name, through ToString, is the key GetPriceForRemainingTime uses to look up
    /// its exponent in Constants.
    /// </summary>
    public enum SkipTimeModifier {
        SkipTimePharma,
        SkipTimeBuild,
        SkipTimeDocTrain,
        SkipTimeTreatment,
        SkipTimeObservation,
        SkipTimeRecovery,
        SkipTimeChiefDoctor
    }

    /// <summary>
    /// Precomputed asinh(0.8), subtracted in the third branch of the doctor cost formula.
    /// </summary>
    private static readonly double asinhyp = ArcSinHyp(0.8f);
    private static readonly ObscuredFloat timeMultiplier = 1f;
    private static readonly ObscuredFloat timeBase = 1f;
    private static readonly ObscuredFloat timePower = 0.4f;

    /// <summary>
    /// Skips null entries and keeps the first mesh on ties, since the comparison is strict. Returns
    /// null for an empty array or an array of only nulls.
    /// </summary>
    public static Mesh FindWidest(this Mesh[] meshes) {
        Mesh result = null;
        foreach (Mesh mesh in meshes) {
            if (mesh != null) {
                if (result == null) {
                    result = mesh;
                    continue;
                }

                if (result.bounds.size.x < mesh.bounds.size.x) {
                    result = mesh;
                }
            }
        }

        return result;
    }

    // One generator for all calls: a new one per call, seeded by the millisecond, repeats its numbers within a millisecond.
    private static readonly Random random = new Random();

    /// <summary>
    /// Per System.Random.Next, min is inclusive and max exclusive.
    /// </summary>
    public static int Random(int min, int max) {
        return random.Next(min, max);
    }

    /// <summary>
    /// For example, 8 bought doctors gives 316.688 from the middle branch, rounded to 317.
    /// </summary>
    public static int GetCurrencyForDoctors(int boughtDoctors) {
        return (int) Math.Round(GetResultForBoughtDoctors(boughtDoctors));
    }

    public static Currencies FindCurrency(string name, bool ignoreCase = false) {
        return EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), name, !ignoreCase);
    }

    /// <summary>
    /// The cost is piecewise. From 0 to 7 it is linear, from 30 up to 240. From 8 to 24 it is a
    /// cubic. Everything else uses the third formula, which includes any negative count.
    /// </summary>
    private static double GetResultForBoughtDoctors(int boughtDoctors) {
        if (0 <= boughtDoctors && boughtDoctors < 8) {
            return 30 * (boughtDoctors + 1);
        }

        if (8 <= boughtDoctors && boughtDoctors < 25) {
            return -0.026000000536441803d * Math.Pow(boughtDoctors, 3) + 12 * Math.Pow(boughtDoctors, 2) -
                   111 * boughtDoctors + 450;
        }

        return 30 * (boughtDoctors + 1) + 570 * (boughtDoctors - 12 - 5 * (ArcSinHyp(boughtDoctors - 8) - asinhyp));
    }

    /// <summary>
    /// The price is round(timeBase * (whole minutes * timeMultiplier) ^ exponent). For example, 90
    /// seconds becomes ceil(1.5) = 2 minutes, so with an exponent e the price is round(2^e). The
    /// price is zero while the tutorial is active.
    /// </summary>
    public static Price GetPriceForRemainingTime(float seconds, SkipTimeModifier modifier) {
        Price result;
        float hardCur = 0f;
        if (!Tutorial.Controller.Instance.IsActive) {
            hardCur = Mathf.Round(timeBase *
                                  Mathf.Pow(Mathf.Ceil(seconds / 60) * timeMultiplier, Constants.Instance.Get(modifier.ToString())));
        }

        result = new Price(Currencies.HardCurrency, hardCur);
        return result;
    }

    /// <summary>
    /// Inverse hyperbolic sine, computed as ln(x + sqrt(x² + 1)).
    /// </summary>
    private static double ArcSinHyp(float x) {
        return Math.Log(x + Math.Sqrt(Math.Pow(x, 2) + 1));
    }

    /// <summary>
    /// True for any reachability other than NotReachable. Unity reports only the kind of network
    /// available here, not whether a server answers.
    /// </summary>
    public static bool CheckForInternetConnection() {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static bool IsValidJson(string strInput) {
        strInput = strInput.Trim();
        // Only text wrapped in braces or brackets is parsed. A bare value such as "42" returns
        // false without parsing.
        if (strInput.StartsWith("{") && strInput.EndsWith("}") ||
            strInput.StartsWith("[") && strInput.EndsWith("]")) {
            try {
                var obj = Newtonsoft.Json.Linq.JToken.Parse(strInput);
                return true;
            }
            catch (JsonReaderException jex) {
                Debug.Log(jex.Message);
                return false;
            }
            catch (Exception ex) {
                Debug.Log(ex.ToString());
                return false;
            }
        }

        return false;
    }

    public static long GenerateUserId() {
        long result;
        System.DateTime date = System.DateTime.Now;

        // The id is built from the last 9 digits of the timestamp, the first 6 digits of DateTime
        // ticks and a random number of 1 to 4 digits.
        var first9 = nanoTime().ToString();
        var next6 = date.Ticks.ToString();
        var last3 = Random(0, 9999).ToString();

        string value = first9.Substring(first9.Length - 9, 9) +
                       next6.Substring(0, 6) +
                       last3;
        // Total length is 16 to 19 digits. Keeping the last 16 drops leading timestamp digits so
        // the id stays within a long.
        if (value.Length > 16) {
            value = value.Substring(value.Length - 16, 16);
        }

        result = long.Parse(value);
        return result;
    }

    private static long nanoTime() {
        long nano = 10000L * Stopwatch.GetTimestamp();
        nano /= 10000;
        nano *= 100;
        return nano;
    }
}
