// Stand-in for the game host's bundle of engine-side interfaces handed to the client (UI widget host, input, renderer, camera, audio).
namespace WelmeZa.ClientCore
{
	public class GameInterfaces
	{
		public IUserInterface UserInterface;
		public IInput Input;
		public IRenderer Renderer;
		public ICamera Camera;
		public IGameCoreAudioLookupService Audio;
	}
}
