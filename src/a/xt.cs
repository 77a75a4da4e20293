// Stand-in for the program's hidden-string class. Every method returns a fixed opaque token made
// from its own name ("xt" and the hex code of each character); it holds none of the hidden text.
// The two whose value the program uses as an HTTP content type give it as "xt/" and the same hex,
// the one it uses as a file pattern as "*.xt" and the same hex.
namespace a;

/// <summary>
/// Each public method returns a string built only from its own name, so the same method gives the
/// same value on every call and no state is kept. PageViewModel reads 뙇뙠, 뙇뙇, 똜똵 and 뙰 once into
/// static readonly fields, and those copies keep the values they had at first use.
/// </summary>
public static class xt
{
    /// <summary>
    /// nameof ties the value to the method's name, so renaming a method changes what it returns.
    /// Any stored or compared copy of the old value then stops matching. Every method down to 뙲
    /// follows this pattern except 똜똑 and 똜똪, which go through MediaType, and 똲뙐, which goes
    /// through FilePattern.
    /// </summary>
    public static string 뗶() => Token(nameof(뗶));
    public static string 뗽() => Token(nameof(뗽));
    public static string 똂() => Token(nameof(똂));
    public static string 똄() => Token(nameof(똄));
    public static string 똆() => Token(nameof(똆));
    public static string 똇() => Token(nameof(똇));
    public static string 똉() => Token(nameof(똉));
    public static string 똏() => Token(nameof(똏));
    public static string 똘() => Token(nameof(똘));
    public static string 똙() => Token(nameof(똙));
    public static string 똛() => Token(nameof(똛));
    public static string 똜뗷() => Token(nameof(똜뗷));
    public static string 똜뗸() => Token(nameof(똜뗸));
    public static string 똜뗽() => Token(nameof(똜뗽));
    public static string 똜똄() => Token(nameof(똜똄));
    public static string 똜똈() => Token(nameof(똜똈));
    public static string 똜똎() => Token(nameof(똜똎));
    public static string 똜똏() => Token(nameof(똜똏));
    public static string 똜또() => Token(nameof(똜또));
    /// <summary>
    /// One of the two media-type forms; its hex part is the same one Token would give for this
    /// name, only the prefix differs.
    /// </summary>
    public static string 똜똑() => MediaType(nameof(똜똑));
    public static string 똜똓() => Token(nameof(똜똓));
    public static string 똜똖() => Token(nameof(똜똖));
    public static string 똜똗() => Token(nameof(똜똗));
    public static string 똜똚() => Token(nameof(똜똚));
    public static string 똜똝() => Token(nameof(똜똝));
    public static string 똜똟() => Token(nameof(똜똟));
    public static string 똜똦() => Token(nameof(똜똦));
    public static string 똜똧() => Token(nameof(똜똧));
    public static string 똜똨() => Token(nameof(똜똨));
    /// <summary>
    /// The second media-type form. Code that compares this value to a plain token of the same name
    /// will not match, because the prefix is "xt/" rather than "xt".
    /// </summary>
    public static string 똜똪() => MediaType(nameof(똜똪));
    public static string 똜똬() => Token(nameof(똜똬));
    public static string 똜똳() => Token(nameof(똜똳));
    public static string 똜똴() => Token(nameof(똜똴));
    public static string 똜똵() => Token(nameof(똜똵));
    public static string 똜똷() => Token(nameof(똜똷));
    public static string 똜똹() => Token(nameof(똜똹));
    public static string 똜똽() => Token(nameof(똜똽));
    public static string 똜똿() => Token(nameof(똜똿));
    public static string 똜뙁() => Token(nameof(똜뙁));
    public static string 똜뙐() => Token(nameof(똜뙐));
    public static string 똜뙑() => Token(nameof(똜뙑));
    public static string 똜뙕() => Token(nameof(똜뙕));
    public static string 똜뙘() => Token(nameof(똜뙘));
    public static string 똜뙚() => Token(nameof(똜뙚));
    public static string 똜뙢() => Token(nameof(똜뙢));
    public static string 똜뙤() => Token(nameof(똜뙤));
    public static string 똜뙥() => Token(nameof(똜뙥));
    public static string 똜뙭() => Token(nameof(똜뙭));
    public static string 똜뙮() => Token(nameof(똜뙮));
    public static string 똜뙰() => Token(nameof(똜뙰));
    public static string 똞() => Token(nameof(똞));
    public static string 똣() => Token(nameof(똣));
    public static string 똩() => Token(nameof(똩));
    public static string 똲뗶() => Token(nameof(똲뗶));
    public static string 똲똃() => Token(nameof(똲똃));
    public static string 똲똇() => Token(nameof(똲똇));
    public static string 똲똉() => Token(nameof(똲똉));
    public static string 똲똏() => Token(nameof(똲똏));
    public static string 똲똗() => Token(nameof(똲똗));
    public static string 똲똞() => Token(nameof(똲똞));
    public static string 똲똟() => Token(nameof(똲똟));
    public static string 똲똡() => Token(nameof(똲똡));
    public static string 똲똧() => Token(nameof(똲똧));
    public static string 똲똪() => Token(nameof(똲똪));
    public static string 똲똫() => Token(nameof(똲똫));
    public static string 똲똼() => Token(nameof(똲똼));
    public static string 똲똿() => Token(nameof(똲똿));
    public static string 똲뙀() => Token(nameof(똲뙀));
    public static string 똲뙂() => Token(nameof(똲뙂));
    public static string 똲뙆() => Token(nameof(똲뙆));
    public static string 똲뙈() => Token(nameof(똲뙈));
    public static string 똲뙎() => Token(nameof(똲뙎));
    /// <summary>
    /// Only method built through FilePattern. For a name of "ab" the result would be
    /// "*.xt00610062", which is Token's value with "*." in front.
    /// </summary>
    public static string 똲뙐() => FilePattern(nameof(똲뙐));
    public static string 똲뙖() => Token(nameof(똲뙖));
    public static string 똲뙧() => Token(nameof(똲뙧));
    public static string 똲뙪() => Token(nameof(똲뙪));
    public static string 똲뙯() => Token(nameof(똲뙯));
    public static string 똲뙱() => Token(nameof(똲뙱));
    public static string 똲뙲() => Token(nameof(똲뙲));
    public static string 똲뙳() => Token(nameof(똲뙳));
    public static string 똶() => Token(nameof(똶));
    public static string 똻() => Token(nameof(똻));
    public static string 똼() => Token(nameof(똼));
    public static string 똾() => Token(nameof(똾));
    public static string 뙇뗺() => Token(nameof(뙇뗺));
    public static string 뙇똘() => Token(nameof(뙇똘));
    public static string 뙇똜() => Token(nameof(뙇똜));
    public static string 뙇똢() => Token(nameof(뙇똢));
    public static string 뙇똨() => Token(nameof(뙇똨));
    public static string 뙇똫() => Token(nameof(뙇똫));
    public static string 뙇뙆() => Token(nameof(뙇뙆));
    /// <summary>
    /// Read into PageViewModel.뙇뙇 when that class is first used.
    /// </summary>
    public static string 뙇뙇() => Token(nameof(뙇뙇));
    public static string 뙇뙍() => Token(nameof(뙇뙍));
    public static string 뙇뙖() => Token(nameof(뙇뙖));
    public static string 뙇뙛() => Token(nameof(뙇뙛));
    /// <summary>
    /// Read into PageViewModel.뙇뙠 when that class is first used.
    /// </summary>
    public static string 뙇뙠() => Token(nameof(뙇뙠));
    public static string 뙇뙥() => Token(nameof(뙇뙥));
    public static string 뙉뗷() => Token(nameof(뙉뗷));
    public static string 뙉뗸() => Token(nameof(뙉뗸));
    public static string 뙉뗽() => Token(nameof(뙉뗽));
    public static string 뙉똈() => Token(nameof(뙉똈));
    public static string 뙉똍() => Token(nameof(뙉똍));
    public static string 뙉또() => Token(nameof(뙉또));
    public static string 뙉똔() => Token(nameof(뙉똔));
    public static string 뙉똚() => Token(nameof(뙉똚));
    public static string 뙉똡() => Token(nameof(뙉똡));
    public static string 뙉똦() => Token(nameof(뙉똦));
    public static string 뙉똩() => Token(nameof(뙉똩));
    public static string 뙉똷() => Token(nameof(뙉똷));
    public static string 뙉뙏() => Token(nameof(뙉뙏));
    public static string 뙉뙕() => Token(nameof(뙉뙕));
    public static string 뙉뙚() => Token(nameof(뙉뙚));
    public static string 뙉뙰() => Token(nameof(뙉뙰));
    public static string 뙊() => Token(nameof(뙊));
    public static string 뙒() => Token(nameof(뙒));
    public static string 뙜() => Token(nameof(뙜));
    public static string 뙝똊() => Token(nameof(뙝똊));
    public static string 뙝똬() => Token(nameof(뙝똬));
    public static string 뙝똷() => Token(nameof(뙝똷));
    public static string 뙝똽() => Token(nameof(뙝똽));
    public static string 뙝뙢() => Token(nameof(뙝뙢));
    public static string 뙝뙤() => Token(nameof(뙝뙤));
    public static string 뙧() => Token(nameof(뙧));
    public static string 뙪() => Token(nameof(뙪));
    /// <summary>
    /// Read into PageViewModel.뙰 when that class is first used.
    /// </summary>
    public static string 뙰() => Token(nameof(뙰));
    public static string 뙲() => Token(nameof(뙲));

    /// <summary>
    /// The result is "xt" followed by four hex digits per UTF-16 unit of the name, so its length is
    /// 2 + 4 × name.Length. Worked example: the name "ab" gives "xt" + "0061" + "0062" =
    /// "xt00610062".
    /// </summary>
    private static string Token(string name) => "xt" + Hex(name);

    // The two values the program sends as HTTP content types: the same token in media-type form.
    private static string MediaType(string name) => "xt/" + Hex(name);

    // The archive's file pattern that the import picker offers: the same token as "*.xt" and the hex.
    private static string FilePattern(string name) => "*." + Token(name);

    /// <summary>
    /// Each char is cast to its UTF-16 code unit (0 to 0xFFFF) and written with "X4", which always
    /// gives four uppercase hex digits and never more. Because every unit takes the same width, two
    /// different names can never produce the same hex string, and the tokens stay distinct as long
    /// as the method names do. A character outside the Basic Multilingual Plane is two UTF-16
    /// units, so it adds eight digits. Example: 'a' (97) becomes "0061".
    /// </summary>
    private static string Hex(string name) => string.Concat(name.Select(c => ((int)c).ToString("X4")));
}
