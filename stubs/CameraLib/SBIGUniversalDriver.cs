// Stand-in for the SBIG universal camera driver (SBIGUDrv.dll) and its P/Invoke layer: the
// command ids, no-error code and parameter/result structs the program passes, and a driver entry
// point that keeps the camera's fan, shutter and LED state and reports it back on a status query.
using System;

namespace Prinetix.CameraLib
{
    /// <summary>
    /// Driver command ids the program passes (by name; numbered in this stand-in's own order).
    /// </summary>
    public enum CameraCommand : ushort
    {
        QUERY_COMMAND_STATUS,
        SBIG_MISCELLANEOUS_CONTROL
    }

    public enum CameraError : ushort
    {
        CE_NO_ERROR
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
                            throw new ArgumentException("Bad parameters.", "parameters");
                        var query = (QueryCommandStatusParams)parameters;
                        if (query.command != (ushort)CameraCommand.SBIG_MISCELLANEOUS_CONTROL)
                            throw new ArgumentException("No status kept for this command.", "parameters");
                        CommandResults = new QueryCommandStatusResults
                        {
                            status = (ushort)((_Misc.fanEnable & 1) | ((_Misc.shutterCommand & 3) << 1) | ((_Misc.ledState & 3) << 3))
                        };
                        return CameraError.CE_NO_ERROR;

                    case CameraCommand.SBIG_MISCELLANEOUS_CONTROL:
                        if (!(parameters is MiscellaneousControlParams))
                            throw new ArgumentException("Bad parameters.", "parameters");
                        var misc = (MiscellaneousControlParams)parameters;
                        if (misc.fanEnable > 1 || misc.shutterCommand > 3 || misc.ledState > 3)
                            throw new ArgumentException("Bad parameters.", "parameters");
                        _Misc = misc;
                        CommandResults = null;
                        return CameraError.CE_NO_ERROR;
                }
                throw new ArgumentException("Unknown command.", "command");
            }
        }
    }
}
