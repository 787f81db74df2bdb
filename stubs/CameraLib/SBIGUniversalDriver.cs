// Stand-in for the SBIG universal camera driver (SBIGUDrv.dll) and its P/Invoke layer: the
// command ids, error codes and parameter/result structs the program passes, and a driver entry
// point that keeps the camera's fan, shutter and LED state and reports it back on a status query.
using System;

namespace Prinetix.CameraLib
{
    /// <summary>
    /// Driver command ids (values as the driver numbers them).
    /// </summary>
    public enum CameraCommand : ushort
    {
        QUERY_COMMAND_STATUS = 12,
        SBIG_MISCELLANEOUS_CONTROL = 13
    }

    public enum CameraError : ushort
    {
        CE_NO_ERROR = 0,
        CE_UNKNOWN_COMMAND = 4,
        CE_BAD_PARAMETER = 6
    }

    public struct MiscellaneousControlParams
    {
        public ushort fanEnable;
        public ushort shutterCommand;
        public ushort ledState;
    }

    public struct QueryCommandStatusParams
    {
        public ushort command;
    }

    /// <summary>
    /// For SBIG_MISCELLANEOUS_CONTROL the status holds the fan in bit 0, the shutter command in
    /// bits 1-2 and the LED state in bits 3-4.
    /// </summary>
    public struct QueryCommandStatusResults
    {
        public ushort status;
    }

    public static class SBIGUniversalDriver
    {
        private static readonly object _Lock = new object();
        private static MiscellaneousControlParams _Misc = new MiscellaneousControlParams { ledState = 1 };

        /// <summary>
        /// Results of the last command that returns any (boxed struct of the requested type).
        /// </summary>
        public static object CommandResults { get; private set; }

        public static CameraError DriverCommand(CameraCommand command, object parameters, Type resultsType)
        {
            lock (_Lock)
            {
                switch (command)
                {
                    case CameraCommand.QUERY_COMMAND_STATUS:
                        if (!(parameters is QueryCommandStatusParams) || resultsType != typeof(QueryCommandStatusResults))
                            return CameraError.CE_BAD_PARAMETER;
                        var query = (QueryCommandStatusParams)parameters;
                        if (query.command != (ushort)CameraCommand.SBIG_MISCELLANEOUS_CONTROL)
                            return CameraError.CE_UNKNOWN_COMMAND;
                        CommandResults = new QueryCommandStatusResults
                        {
                            status = (ushort)((_Misc.fanEnable & 1) | ((_Misc.shutterCommand & 3) << 1) | ((_Misc.ledState & 3) << 3))
                        };
                        return CameraError.CE_NO_ERROR;

                    case CameraCommand.SBIG_MISCELLANEOUS_CONTROL:
                        if (!(parameters is MiscellaneousControlParams))
                            return CameraError.CE_BAD_PARAMETER;
                        var misc = (MiscellaneousControlParams)parameters;
                        if (misc.fanEnable > 1 || misc.shutterCommand > 3 || misc.ledState > 3)
                            return CameraError.CE_BAD_PARAMETER;
                        _Misc = misc;
                        CommandResults = null;
                        return CameraError.CE_NO_ERROR;
                }
                return CameraError.CE_UNKNOWN_COMMAND;
            }
        }
    }
}
