/*
 * Keeps a copy of the agent's settings in seven fields that the constructor fills with one
 * GetSettings call and that nothing here refreshes later. Each property setter stores its value
 * and calls Save, which sends every cached field through SetSettings and then raises Saved, so a
 * change made to the agent elsewhere after construction is overwritten by the next save from here.
 */
using System;
using VELTAREX;

namespace FileDirect.ViewModels {
    /// <summary>
    /// The agent's seven settings, read once through the engine. Setting any of them hands all
    /// seven back to the agent and raises Saved.
    /// </summary>
    public class SettingsViewModel {
        private string connectionServer;
        private string apiServer;
        private uint port;
        private string stunTurn;
        private int gatewayInstancePriority;
        private uint maxGatewayInstanceCount;
        private uint maxTimeBetweenGatewayProcessingInSeconds;

        public event Action Saved;

        public SettingsViewModel() {
            // The out arguments follow the agent's parameter order; three are strings and three
            // are uint, so swapping two of the same type still compiles.
            VELTAREXEngine.Instance.GetSettings(out connectionServer, out apiServer, out port, out stunTurn,
                                                out gatewayInstancePriority, out maxGatewayInstanceCount,
                                                out maxTimeBetweenGatewayProcessingInSeconds);
        }

        public string ConnectionServer {
            get => connectionServer;
            // There is no comparison with the old value, so assigning the same value still calls
            // the agent and raises Saved.
            set { connectionServer = value; Save(); }
        }

        public string ApiServer {
            get => apiServer;
            set { apiServer = value; Save(); }
        }

        public uint Port {
            get => port;
            set { port = value; Save(); }
        }

        public string StunTurn {
            get => stunTurn;
            set { stunTurn = value; Save(); }
        }

        public int GatewayInstancePriority {
            get => gatewayInstancePriority;
            set { gatewayInstancePriority = value; Save(); }
        }

        public uint MaxGatewayInstanceCount {
            get => maxGatewayInstanceCount;
            set { maxGatewayInstanceCount = value; Save(); }
        }

        public uint MaxTimeBetweenGatewayProcessingInSeconds {
            get => maxTimeBetweenGatewayProcessingInSeconds;
            set { maxTimeBetweenGatewayProcessingInSeconds = value; Save(); }
        }

        private void Save() {
            VELTAREXEngine.Instance.SetSettings(connectionServer, apiServer, port, stunTurn, gatewayInstancePriority,
                                                maxGatewayInstanceCount, maxTimeBetweenGatewayProcessingInSeconds);
            // Raised only after SetSettings returns; if that call throws, listeners hear nothing.
            Saved?.Invoke();
        }
    }
}
