// Stand-in for the game application's mod entry point base (the host's mod API): the hooks the core calls, doing nothing unless a mod overrides them.
using WelmeZa.GameCore;

namespace WelmeZa.AppCore
{
	public class ModEntryPointAdapter
	{
		public virtual void Initialize(ModSettings modSettings) { }
		public virtual void Shutdown() { }
		public virtual void OnPreGameServer() { }
		public virtual void OnGameServerReady() { }
		public virtual void OnServerUpdate() { }
		public virtual void OnExitGame() { }
	}
}
