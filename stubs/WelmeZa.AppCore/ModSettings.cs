// Stand-in for the game application's mod settings (namespace WelmeZa.GameCore, where the core and the mod name it): what the host hands the mod and the core (application, data, text, help text, object factory, mod entry point).
using WelmeZa.AppCore;
using WelmeZa.ClientCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
	public class ModSettings
	{
		public IApplication App;
		public Infos Infos;
		public TextManager TextManager;
		public HelpText HelpText;
		public GameFactory Factory;
		public ModEntryPointAdapter ModEntryPoint;

		public ModSettings(IApplication pApp, Infos pInfos, TextManager pTextManager, HelpText pHelpText, GameFactory pFactory, ModEntryPointAdapter pModEntryPoint)
		{
			App = pApp;
			Infos = pInfos;
			TextManager = pTextManager;
			HelpText = pHelpText;
			Factory = pFactory;
			ModEntryPoint = pModEntryPoint;
		}

		/// <summary>
		/// The same settings with another application.
		/// </summary>
		public ModSettings(IApplication pApp, ModSettings pOther) : this(pApp, pOther.Infos, pOther.TextManager, pOther.HelpText, pOther.Factory, pOther.ModEntryPoint)
		{
		}

		public virtual Game CreateGame()
		{
			return Factory.CreateGame(this);
		}
	}
}
