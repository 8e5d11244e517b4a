// Imported by DeviceChangeEventArgs and VantageTagAgent; nothing of it is used.
namespace Evritra.VantageService.Utilities.Standard
{
}
