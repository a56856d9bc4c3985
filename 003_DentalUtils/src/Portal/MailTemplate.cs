using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class MailTemplate : MVVM.PropertyChangedBase
{
    [JsonProperty]
    public UIPropertyC<string> Subject { get; }

    [JsonProperty]
    public UIPropertyC<string> Body { get; }

    public MailTemplate()
    {
        Subject = new UIPropertyC<string>(UID(nameof(Subject)));
        Body = new UIPropertyC<string>(UID(nameof(Body)));
    }

    /// <summary>
    /// enforce: true makes the values apply even when they match the current ones, so both properties
    /// are always set.
    /// </summary>
    public MailTemplate(string subject, string body)
    {
        Subject = new UIPropertyC<string>(UID(nameof(Subject)));
        Subject.Set(subject, enforce: true);

        Body = new UIPropertyC<string>(UID(nameof(Body)));
        Body.Set(body, enforce: true);
    }
}
