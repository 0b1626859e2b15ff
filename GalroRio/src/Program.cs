/*
 * Entry point that hands one DTPService to the Service Control Manager; ServiceBase.Run blocks
 * until the service stops.
 */
using System.ServiceProcess;

namespace GalroRio
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new DTPService()
            };
                    
            ServiceBase.Run(ServicesToRun);
            

        }      
    }
}
