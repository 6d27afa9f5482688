/*
 * Handles the demo-limit notice by showing the message in an info dialog titled with the product
 * name, then always reports Close once that dialog has been awaited, whatever the user chose.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed class MessageAdvertisementDialogService : IAdvertisementDialogService
{
    private readonly IMessageDialogService messageDialogService;

    public MessageAdvertisementDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    public async Task<AdvertisementDialogResult> ShowDemoLimitAsync(string message)
    {
        await messageDialogService.ShowInfoAsync("BulkPDF Business", message);
        return AdvertisementDialogResult.Close;
    }
}
