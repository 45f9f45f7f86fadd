/*
 * Holds a single GatewayRepository, created by the static constructor and shared through Rep.
 */
namespace Sylelin.Networking.Gateway
{
    public static class GatewayRepositoryDeputy
    {
        private static GatewayRepository _repository;

        static GatewayRepositoryDeputy()
        {
             _repository = new GatewayRepository();
       }

        public static GatewayRepository Rep { get { return _repository; } }
    }
}
