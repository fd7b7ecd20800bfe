using System.Net.Sockets;
using System.Text;

namespace AuditorNET
{
	public class SocketStateObject
	{
		public Socket workSocket;

		private int _buffersize;

		public byte[] buffer;

		public StringBuilder sb;

		public int BufferSize => _buffersize;

		public SocketStateObject()
		{
			workSocket = null;
			_buffersize = 12288;
			// The buffer is one byte larger than BufferSize, 12289 bytes by default.
			buffer = new byte[BufferSize + 1];
			sb = new StringBuilder();
		}
	}
}
