/*
 * Extension helpers that build a new OcmInformation from an existing one, always keeping its Id
 * and last sync and connection times.
 */
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm
{
    static class OcmExtensions
    {
        public static OcmInformation GetDefault(this OcmInformation ocmInformation)
        {
            // Copies only these five members, so any other member of OcmInformation takes its
            // default value and the source object is left unchanged.
            return new OcmInformation()
            {
                Id = ocmInformation.Id,
                ConnectionStatus = ocmInformation.ConnectionStatus,
                EnrollStatus = ocmInformation.EnrollStatus,
                LastConfigurationSync = ocmInformation.LastConfigurationSync,
                LastServerConnection = ocmInformation.LastServerConnection
            };
        }

        public static OcmInformation GetUnenrolledOcmInformation(this OcmInformation ocmInformation)
        {
            // Unlike GetDefault, this discards the source statuses and forces Disconnected and
            // Unenrolled.
            return new OcmInformation()
            {
                Id = ocmInformation.Id,
                ConnectionStatus = ConnectionStatus.Disconnected,
                EnrollStatus = EnrollStatus.Unenrolled,
                LastConfigurationSync = ocmInformation.LastConfigurationSync,
                LastServerConnection = ocmInformation.LastServerConnection
            };
        }
    }
}
