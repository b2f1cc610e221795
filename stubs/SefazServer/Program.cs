// Local replacement for the web services the 006 client libraries call (see Servidor.cs).
// Usage: SefazServer.exe PORT   (serves http://127.0.0.1:PORT/<proxy class>.asmx until Enter or end of input)
using System;

namespace SefazServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int porta;
            if (args.Length < 1 || !int.TryParse(args[0], out porta))
            {
                Console.Error.WriteLine("uso: SefazServer.exe PORTA");
                return 2;
            }
            using (Servidor servidor = new Servidor(porta))
            {
                servidor.Iniciar();
                Console.WriteLine("SefazServer em http://127.0.0.1:" + porta + "/");
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
