using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class msUtility
{
    private static EEditMode _editMode = EEditMode.Normal;
    private static readonly string _instanceID = Guid.NewGuid().ToString();
    private static LogicDataTunnelManager _logicDataTunnelManager = null;

    /// <summary>
    /// Raised with the new mode each time editMode is set.
    /// </summary>
    public static Action<EEditMode> onChangeEditMode;

    /// <summary>
    /// Sunrise/sunset event modes are offered only when the app reports the feature.
    /// </summary>
    public static bool isSunriseSunsetPresent = false;

    public static EEditMode editMode
    {
        get { return _editMode; }
        set
        {
            _editMode = value;
            if (onChangeEditMode != null)
                onChangeEditMode(value);
        }
    }

    /// <summary>
    /// One id for the running app; tunnel replies are addressed to it.
    /// </summary>
    public static string InstanceID()
    {
        return _instanceID;
    }

    public static LogicDataTunnelManager logicDataTunnelManager()
    {
        return _logicDataTunnelManager;
    }

    public static void SetLogicDataTunnelManager(LogicDataTunnelManager manager)
    {
        _logicDataTunnelManager = manager;
    }

    /// <summary>
    /// Lower-case hex MD5 of the text's UTF-8 bytes.
    /// </summary>
    public static string CalculateMD5Hash(string input)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
        return string.Concat(hash.Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// Rounds to the nearest step, then to numberOfDigit digits. For example, 21.37 with step 0.5
    /// gives 21.5.
    /// </summary>
    public static double RoundWithStep(float value, float step, int numberOfDigit)
    {
        double steps = Math.Round(value / (double)step, MidpointRounding.AwayFromZero);
        return Math.Round(steps * step, numberOfDigit, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The node's value names, keyed as the row keys its values.
    /// </summary>
    public static Dictionary<double, string> AsMSTextFormat(this Dictionary<float, string> textFormat)
    {
        return textFormat.ToDictionary(pair => (double)pair.Key, pair => pair.Value);
    }
}
