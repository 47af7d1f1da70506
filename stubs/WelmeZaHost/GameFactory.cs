// Stand-in for the game host's object factory (ModSettings.Factory): makes the core's game objects, so a mod can hand out subclasses.
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
	public class GameFactory
	{
		public virtual Game CreateGame(ModSettings pModSettings) { return new Game(pModSettings); }
		public virtual Tile CreateTile() { return new Tile(); }
		public virtual Player CreatePlayer() { return new Player(); }
		public virtual Tribe CreateTribe() { return new Tribe(); }
		public virtual City CreateCity() { return new City(); }
		public virtual Unit CreateUnit() { return new Unit(); }
		public virtual Character CreateCharacter() { return new Character(); }
		public virtual TextManager CreateTextManager(Infos pInfos, LanguageType eLanguage) { return new TextManager(pInfos, eLanguage); }
	}
}
