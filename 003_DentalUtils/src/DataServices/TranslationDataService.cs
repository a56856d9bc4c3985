/*
 * Fetches and adds UI text translations through a remote HTTP API. A TranslationDataService is
 * created for one text group and one language pair. On first use, GetAsync loads the whole group
 * through RefreshAsync and looks the key up in that cached list. If the key is absent, it can
 * register the key with default English text through InsertAsync. Both requests are GET calls that
 * carry a URL-encoded JSON query in the query string, and responses are deserialized into
 * TranslationData items. Network and parse errors are caught and reported as a false result
 * instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dental.Utils.DataServices;

public class TranslationData
{
    public string Key { get; set; }
    public string Translation { get; set; }
    public string Fallback { get; set; }

    /// <summary>
    /// Picks the first non-blank text in this order: translation, then fallback, then the key in
    /// parentheses. For example, key "Save" with both texts blank gives "(Save)".
    /// </summary>
    public string Text()
    {
        if (!string.IsNullOrWhiteSpace(Translation))
        {
            return Translation;
        }

        if (!string.IsNullOrWhiteSpace(Fallback))
        {
            return Fallback;
        }

        return "(" + Key + ")";
    }
}

public class TranslationDataService
{
    /// <summary>
    /// Each member maps to the group key string sent to the API, through Type2String.
    /// </summary>
    public enum Types
    {
        Resources,
        Strings,
        StringsBoth,
        StringsCad,
        StringsMgr,
        StringsWte,
        StringsWorktype
    }

    /// <summary>
    /// Member names are "iso_" plus a two-letter code, and Lang2String and String2Lang depend on
    /// that exact prefix.
    /// </summary>
    public enum Languages
    {
        iso_ab,
        iso_aa,
        iso_af,
        iso_ak,
        iso_sq,
        iso_am,
        iso_ar,
        iso_an,
        iso_hy,
        iso_as,
        iso_av,
        iso_ae,
        iso_ay,
        iso_az,
        iso_bm,
        iso_ba,
        iso_eu,
        iso_be,
        iso_bn,
        iso_bh,
        iso_bi,
        iso_bs,
        iso_br,
        iso_bg,
        iso_my,
        iso_ca,
        iso_ch,
        iso_ce,
        iso_ny,
        iso_zh,
        iso_cv,
        iso_kw,
        iso_co,
        iso_cr,
        iso_hr,
        iso_cs,
        iso_da,
        iso_dv,
        iso_nl,
        iso_dz,
        iso_en,
        iso_eo,
        iso_et,
        iso_ee,
        iso_fo,
        iso_fj,
        iso_fi,
        iso_fr,
        iso_ff,
        iso_gl,
        iso_ka,
        iso_de,
        iso_el,
        iso_gn,
        iso_gu,
        iso_ht,
        iso_ha,
        iso_he,
        iso_hz,
        iso_hi,
        iso_ho,
        iso_hu,
        iso_ia,
        iso_id,
        iso_ie,
        iso_ga,
        iso_ig,
        iso_ik,
        iso_io,
        iso_is,
        iso_it,
        iso_iu,
        iso_ja,
        iso_jv,
        iso_kl,
        iso_kn,
        iso_kr,
        iso_ks,
        iso_kk,
        iso_km,
        iso_ki,
        iso_rw,
        iso_ky,
        iso_kv,
        iso_kg,
        iso_ko,
        iso_ku,
        iso_kj,
        iso_la,
        iso_lb,
        iso_lg,
        iso_li,
        iso_ln,
        iso_lo,
        iso_lt,
        iso_lu,
        iso_lv,
        iso_gv,
        iso_mk,
        iso_mg,
        iso_ms,
        iso_ml,
        iso_mt,
        iso_mi,
        iso_mr,
        iso_mh,
        iso_mn,
        iso_na,
        iso_nv,
        iso_nd,
        iso_ne,
        iso_ng,
        iso_nb,
        iso_nn,
        iso_no,
        iso_ii,
        iso_nr,
        iso_oc,
        iso_oj,
        iso_cu,
        iso_om,
        iso_or,
        iso_os,
        iso_pa,
        iso_pi,
        iso_fa,
        iso_pl,
        iso_ps,
        iso_pt,
        iso_qu,
        iso_rm,
        iso_rn,
        iso_ro,
        iso_ru,
        iso_sa,
        iso_sc,
        iso_sd,
        iso_se,
        iso_sm,
        iso_sg,
        iso_sr,
        iso_gd,
        iso_sn,
        iso_si,
        iso_sk,
        iso_sl,
        iso_so,
        iso_st,
        iso_es,
        iso_su,
        iso_sw,
        iso_ss,
        iso_sv,
        iso_ta,
        iso_te,
        iso_tg,
        iso_th,
        iso_ti,
        iso_bo,
        iso_tk,
        iso_tl,
        iso_tn,
        iso_to,
        iso_tr,
        iso_ts,
        iso_tt,
        iso_tw,
        iso_ty,
        iso_ug,
        iso_uk,
        iso_ur,
        iso_uz,
        iso_ve,
        iso_vi,
        iso_vo,
        iso_wa,
        iso_cy,
        iso_wo,
        iso_fy,
        iso_xh,
        iso_yi,
        iso_yo,
        iso_za,
        iso_zu
    }

    private string Type2String(Types types)
    {
        switch(types)
        {
            case Types.Resources        : return "RESOURCES";
            case Types.Strings          : return "STRINGS";
            case Types.StringsBoth      : return "STRINGSBOTH";
            case Types.StringsCad       : return "STRINGSCAD";
            case Types.StringsMgr       : return "STRINGSMGR";
            case Types.StringsWte       : return "STRINGSWTE";
            case Types.StringsWorktype  : return "Worktype";
            default                     : return "UNDEFINED";
        }
    }

    private static string Lang2String(Languages types)
    {
        // Drops the four-character "iso_" prefix, so iso_de becomes "de".
        return types.ToString().Substring(4);
    }

    public static Languages String2Lang(string language)
    {
        // Input is lower-cased and only "en-us" is reduced to "en". Another region tag such as
        // "de-de" matches no member and throws KeyNotFoundException, and a null argument throws at
        // ToLower.
        language = language.ToLower();
        if(language == "en-us")
        {
            language = "en";
        }

        if(!Enum.TryParse("iso_" + language, true, out Languages result))
        {
            throw new KeyNotFoundException("'" + language + "' does not exist!");
        }

        return result;
    }

    private string GetLink(Types type, Languages lang, Languages fallback = Languages.iso_en)
    {
        // Asks for two language columns and aliases them translation and fallback, which line up
        // with the TranslationData properties the response is read into. Rows are filtered by
        // group key.
        var querry = @"{""columns"":[{""name"":""" + Lang2String(lang) + @""",""alias"":""translation""},{""name"":""" + Lang2String(fallback) + @""",""alias"":""fallback""}], ""conditions"":[{""subject"": ""group_key"", ""condition"":""LIKE '" + Type2String(type) + @"'""}]}";
        // URL-encoding keeps the JSON quotes and braces intact inside the query string.
        return "https://translations.example/Engine/API/_request.php?api=converto&method=LOAD&request=" + WebUtility.UrlEncode(querry);
    }

    private string SetLink(Types type, string key, string enTranslation)
    {
        // JsonConvert.ToString quotes and escapes the key and text, so any characters in them
        // still yield valid JSON. The language is always "en".
        var querry = @"{""lang"":""en"",""val"":" + JsonConvert.ToString(enTranslation) + @",""prov"":false,""key"":" + JsonConvert.ToString(key) + @",""group"":""" + Type2String(type) + @"""}";
        return "https://translations.example/Engine/API/_request.php?api=converto&method=ADD&request=" + WebUtility.UrlEncode(querry);
    }

    public Types TranslationType { get; private set; }
    public Languages Language { get; private set; }
    public Languages FallBack { get; private set; }
    /// <summary>
    /// Stays null until a load succeeds; GetAsync treats null as "not loaded yet".
    /// </summary>
    public List<TranslationData> Translations { get; private set; }

    public TranslationDataService(Types type, Languages lang, Languages fallback = Languages.iso_en)
    {
        TranslationType = type;
        Language = lang;
        FallBack = fallback;
    }

    public async Task<string> GetAsync(string key, string defaultValue = null, bool addIfMissing = true)
    {
        if(defaultValue == null)
        {
            // The default text matches the last-resort form of TranslationData.Text.
            defaultValue = "(" + key + ")";
        }

        if(Translations == null)
        {
            await RefreshAsync();
        }

        // The null-conditional is needed because a failed refresh leaves the list null.
        var ret = Translations?.FirstOrDefault(f => f.Key == key);
        // A missing key is sent to the server with the default text, but this call still returns
        // the default. The insert's result is not checked.
        if(ret == null & addIfMissing)
        {
            await InsertAsync(key, defaultValue);
        }

        return ret == null ? defaultValue : ret.Text();
    }

    public async Task<bool> RefreshAsync()
    {
        try
        {
            // A new client is created per call and disposed when the method ends, through the
            // using declarations.
            using var httpClient = new HttpClient();
            using var request = new HttpRequestMessage();
            request.RequestUri = new(GetLink(TranslationType, Language, FallBack));
            request.Method = HttpMethod.Get;
            using var response = await httpClient.SendAsync(request);
            // The whole list is replaced. If the request or parsing throws, the assignment is
            // skipped and the previous list stays.
            Translations = JsonConvert.DeserializeObject<List<TranslationData>>(await response.Content.ReadAsStringAsync());
            return true;
        }
        catch(Exception)
        {
            return false;
        }
    }

    public async Task<bool> InsertAsync(string key, string enTranslation, bool autoRefresh = true)
    {
        try
        {
            using var httpClient = new HttpClient();
            using var request = new HttpRequestMessage();
            request.RequestUri = new(SetLink(TranslationType, key, enTranslation));
            // Adding also uses GET, because all of the data travels in the query string.
            request.Method = HttpMethod.Get;
            using var response = await httpClient.SendAsync(request);
            // The ADD response is parsed into the same list. With autoRefresh, the group is then
            // reloaded, so the cache ends up holding the LOAD result.
            Translations = JsonConvert.DeserializeObject<List<TranslationData>>(await response.Content.ReadAsStringAsync());
            if(autoRefresh)
            {
                await RefreshAsync();
            }
            return true;
        }
        catch(Exception)
        {
            // Any failure, including the refresh above, is reported only as false.
            return false;
        }
    }
}
