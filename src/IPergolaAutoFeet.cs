using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// An option of a pergola (blades, blinds, glass, lights...) that FunctionConf_PergolaAutoFeet finds on
/// its own GameObject, builds for each bay and writes in its save.
/// </summary>
public interface IPergolaAutoFeet
{
    void Init(Transform parent, FunctionConf_PergolaAutoFeet origin);

    IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew);

    void Clear();

    void LoadOption(BinaryReader buf);

    void SaveOption(BinaryWriter buf);

    ArrayList GetConfig();

    void SetConfig(ArrayList al);
}
