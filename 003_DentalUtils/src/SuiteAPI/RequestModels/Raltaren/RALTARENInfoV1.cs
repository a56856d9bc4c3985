/*
 * Request body sent by RALTAREN.SetInfoV1, carrying module key, login and language.
 */
namespace Dental.Utils.SuiteAPI.RequestModels.Raltaren;

public class RALTARENInfoV1
{
    public string ModuleKey { get; set; }
    public string Login { get; set; }
    public string Language { get; set; }
}
