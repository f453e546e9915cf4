/*
 * Platform contract for the board socket link: wifi and ping checks, initialisation, starting and
 * stopping measures, and sleep. It also covers version, matrix size, seller and plate-type
 * queries, some of them in synchronous forms that return a result.
 */
using Teltenix.Moss.Models;

namespace Teltenix.Moss.Services
{
    public interface IConnectivitySocket
    {
        bool HasWifiNetwork();
        bool HasSuccessOnPing();
        bool Init();
        void SetSource(BoardBytesSource source);
        bool Start();
        void StartDynamic(SettingMeasure m);
        void StartPosturo(SettingMeasure m);
        void Stop();
        bool Sleep();
        void AskVersion();
        int AskVersionSynch();
        void AskFpga();
        void AskSizeMatrix();
        bool AskSizeMatrixSynch();
        bool AskSeller();
        bool AskSellerTypeAndSize();
        void OnTimeDataSend(string ip, string port, string data);

        bool AskTypePlateSynch();

        void UnlockPlate();

        void ReinitIP();

    }
}
