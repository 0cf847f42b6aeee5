// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): the texts the app shows.
namespace IXVEVO.PrintPreview.Services.Localization
{
    public interface ILocalizationService
    {
        string LocalizeString(string key);

        string LocalizeOptionName(string option, string value);
    }
}
