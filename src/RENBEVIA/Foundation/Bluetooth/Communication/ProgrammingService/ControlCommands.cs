namespace RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService
{
	/// <summary>
	///     A command of the control channel.
	/// </summary>
	public class ControlCommands
	{
		/// <summary>
		///     Create new command.
		/// </summary>
		public ControlCommands(CommandId commandId, byte[] payload)
		{
			Id = commandId;
			Payload = payload;
		}

		public enum CommandId : byte
		{
			ConnectionControl = 1,
			ConnectionPriority = 2,
		}

		/// <summary>
		///     Asks for the high connection priority.
		/// </summary>
		public static ControlCommands ConnectionPriorityUpdateHighRequest => new ControlCommands(CommandId.ConnectionPriority, new byte[] { 1 });

		public CommandId Id { get; }

		public byte[] Payload { get; }
	}
}
