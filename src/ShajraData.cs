/*
 * Holds one family tree record as strings and string lists, with a font choice and two flags, and
 * moves it to and from an indented JSON file. SaveToFile serializes the public properties.
 * LoadFromFile reads them back and replaces nulls in several properties. IsEmpty reports whether
 * any tree content has been entered and ignores the font and flag settings. FautOffspring groups
 * sons and daughters under a parent name, and FautGroups stores these groups.
 */
namespace ShajraWirasat;

/// <summary>
/// مکمل شجرہ نسب کا ڈیٹا۔
/// </summary>
public class ShajraData
{
    // ── ہیڈر ──
    public string FormNo             { get; set; } = "";
    public string Dated              { get; set; } = "";
    public string Mohal              { get; set; } = "";
    public string ShajraNasb         { get; set; } = "";

    // ── رشتے ──
    public string Dada               { get; set; } = "";
    public string Dadi               { get; set; } = "";
    public string Nana               { get; set; } = "";
    public string Nani               { get; set; } = "";
    public string Walid               { get; set; } = "";
    public string Walida              { get; set; } = "";
    public string Walida2             { get; set; } = "";

    // ── اولاد ──
    public List<string> Bhai           { get; set; } = new();  // بھائی
    public List<string> Behen          { get; set; } = new();  // بہن
    public List<string> Beta            { get; set; } = new();  // بیٹا
    public List<string> Beti            { get; set; } = new();  // بیٹی
    public List<string> Pota             { get; set; } = new();  // پوتا
    public List<string> Poti             { get; set; } = new();  // پوتی
    public List<string> FautBeta       { get; set; } = new();  // فوت شدہ بیٹا
    public List<string> FautBeti       { get; set; } = new();  // فوت شدہ بیٹی
    public List<string> Dota             { get; set; } = new();  // نواسہ
    public List<string> Doti             { get; set; } = new();  // نواسی

    /// <summary>
    /// Each entry pairs a parent name with its own son and daughter lists, kept apart from the flat
    /// FautBeta and FautBeti lists.
    /// </summary>
    public List<FautOffspring> FautGroups { get; set; } = new();

    // ── دستخط ──
    public string HukmRevenueOfficer { get; set; } = "";

    // ── فونٹ کی ترجیحات ──
    public string FontName  { get; set; } = "";
    public float  FontScale { get; set; } = 1.0f; // فونٹ کا پیمانہ

    public bool IsFemale    { get; set; } = false;
    public bool IsUnmarried { get; set; } = false;

    // ── عام طریقے ──
    public bool IsEmpty() =>
        string.IsNullOrWhiteSpace(FormNo) && string.IsNullOrWhiteSpace(Dated) &&
        string.IsNullOrWhiteSpace(Mohal) && string.IsNullOrWhiteSpace(ShajraNasb) &&
        string.IsNullOrWhiteSpace(Dada) && string.IsNullOrWhiteSpace(Dadi) &&
        string.IsNullOrWhiteSpace(Nana) && string.IsNullOrWhiteSpace(Nani) &&
        string.IsNullOrWhiteSpace(Walid) && string.IsNullOrWhiteSpace(Walida) &&
        string.IsNullOrWhiteSpace(Walida2) && string.IsNullOrWhiteSpace(HukmRevenueOfficer) &&
        Bhai.Count == 0 && Behen.Count == 0 && Beta.Count == 0 && Beti.Count == 0 &&
        Pota.Count == 0 && Poti.Count == 0 && FautBeta.Count == 0 && FautBeti.Count == 0 &&
        Dota.Count == 0 && Doti.Count == 0 && FautGroups.Count == 0;

    public void SaveToFile(string path)
    {
        var opts = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
        string json = System.Text.Json.JsonSerializer.Serialize(this, opts);
        // UTF8Encoding(false) writes the file without a byte order mark; an existing file at the
        // path is overwritten.
        File.WriteAllText(path, json, new System.Text.UTF8Encoding(false));
    }

    public static ShajraData LoadFromFile(string path)
    {
        string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
        // Deserialize returns null when the file holds the JSON literal null, and that case is
        // turned into an exception here; malformed JSON throws from the serializer itself.
        var data = System.Text.Json.JsonSerializer.Deserialize<ShajraData>(json)
            ?? throw new InvalidDataException("فائل کا ڈیٹا درست نہیں ہے");
        // Defaults for null values
        data.FormNo ??= ""; data.Dated ??= ""; data.Mohal ??= "";
        // Properties absent from the JSON keep their initializers, but an explicit null in the
        // file overwrites them, which is why these properties can arrive null.
        data.ShajraNasb ??= ""; data.Dada ??= ""; data.Dadi ??= "";
        data.Nana ??= ""; data.Nani ??= ""; data.Walid ??= ""; data.Walida ??= "";
        // A zero or negative scale, such as 0 or -2, is reset to 1, while a value such as 1.5
        // passes through unchanged.
        data.FontName ??= ""; data.FontScale = data.FontScale <= 0 ? 1f : data.FontScale;
        // Each if is its own statement on the shared line, so each null list is replaced by a new
        // empty one independently of its neighbour.
        if (data.Bhai == null) data.Bhai = new(); if (data.Behen == null) data.Behen = new();
        if (data.Beta == null) data.Beta = new(); if (data.Beti == null) data.Beti = new();
        if (data.Pota == null) data.Pota = new(); if (data.Poti == null) data.Poti = new();
        return data;
    }
}

/// <summary>
/// فوت شدہ والد کے تحت اولاد۔
/// </summary>
public class FautOffspring
{
    public string ParentName { get; set; } = "";
    public List<string> Sons     { get; set; } = new();
    public List<string> Daughters { get; set; } = new();
}
