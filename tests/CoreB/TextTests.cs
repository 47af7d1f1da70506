// Text built from entries (TextManager, TextBuilder, the text nodes) and help links.
using System.Collections.Generic;
using System.Linq;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using Xunit;

namespace Tests.CoreB
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets a fresh game and its own text
	/// entries.
	/// </summary>
	public class TextTests
	{
		readonly Game mpGame = CoreGame.Create();
		TextManager Text => mpGame.textManager();

		/// <summary>
		/// Stores zText under TEXT_TEST and evaluates it. Each later call replaces the entry, so
		/// one test can evaluate many texts. Strings, ints and bools are wrapped with TEXTVAR, and
		/// anything else is cast to TextVariable, so null reaches the text as a null argument.
		/// </summary>
		string Eval(string zText, params object[] aArguments)
		{
			Text.AddText("TEXT_TEST", zText);
			List<TextVariable> lArguments = new List<TextVariable>();
			foreach (object pArgument in aArguments)
			{
				lArguments.Add((pArgument is string zArgument) ? zArgument.TEXTVAR() : (pArgument is int iArgument) ? iArgument.TEXTVAR() : (pArgument is bool bArgument) ? bArgument.TEXTVAR() : (TextVariable)pArgument);
			}
			return Str("TEXT_TEST".TEXTVAR(Text, lArguments));
		}

		string Str(TextVariable pText)
		{
			// Renders the text into a new builder and returns it as a string.
			return Text.TEXT(new Ixretec.SystemCore.StringBuilder(), pText).ToString();
		}

		[Fact]
		public void TextBuilderJoinsLinesAndLists()
		{
			// These entries are the patterns the builder's scopes join with. Their effect shows in
			// the expected string below.
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_COMMA_SPACE_TWO", "{0}, {1}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_AND_TWO", "{0} and {1}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_COMMA_AND_TWO", "{0}, and {1}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_NEWLINE_CONCAT_TWO", "{0}<br>{1}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_BULLET_LIST_BUILDER_FIRST", "* {0}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_CONCAT_TWO", "{0}{1}");
			CoreGame.AddText(mpGame, "TEXT_HELPTEXT_ENCLOSED_PARENTHESIS", "({0})");
			CoreGame.AddText(mpGame, "TEXT_HELLO", "Hello, {0}!");
			CoreGame.AddText(mpGame, "TEXT_UNITS", "{LIST-COUNT} units: {LIST}");

			using (TextBuilder pBuilder = TextBuilder.GetTextBuilder(Text))
			{
				pBuilder.AddTEXT("TEXT_HELLO", "Arn".TEXTVAR());
				// With COMMA_AND, three items become "a, b, and c" and two become "a and b".
				using (pBuilder.BeginScope(TextBuilder.ScopeType.COMMA_AND))
				{
					pBuilder.Add("a").Add("b").Add("c");
				}
				using (pBuilder.BeginScope(TextBuilder.ScopeType.COMMA_AND))
				{
					pBuilder.Add("a").Add("b");
				}
				// The scope's header text gets the item count in {LIST-COUNT} and the joined items
				// in {LIST}, giving "2 units: x, y".
				using (pBuilder.BeginScope(TextBuilder.ScopeType.COMMA, "TEXT_UNITS".TEXTVAR(Text)))
				{
					pBuilder.Add("x").Add("y");
				}
				using (pBuilder.BeginScope(TextBuilder.ScopeType.BULLET))
				{
					pBuilder.Add("p").Add("q");
				}
				// An empty scope adds nothing, not even a line break.
				using (pBuilder.BeginScope(TextBuilder.ScopeType.COMMA_AND))
				{
				}
				// A parenthesis opening a scope counts as its first item.
				using (pBuilder.BeginScope(TextBuilder.ScopeType.COMMA))
				{
					pBuilder.AddWithParenthesis("r").Add("s");
				}
				// Top-level entries are joined with <br>, and the bullet scope puts each item on
				// its own "* " line.
				Assert.Equal("Hello, Arn!<br>a, b, and c<br>a and b<br>2 units: x, y<br>* p<br>* q<br>(r), s", pBuilder.ProfiledToString());
			}
		}

		[Fact]
		public void NodesPickTheirBranch()
		{
			// Arguments, forms and numbers
			Text.AddText("TEXT_UNIT", "unit~units");
			// In {1,1} the second number picks form 1 of "unit~units", so "units". 1234567 gets
			// thousands separators, and SHOW_SIGN gives "+5".
			Assert.Equal("3 units, 1,234,567 +5", Eval("{0} {1,1}, {2} {3}", 3, "TEXT_UNIT".TEXTVAR(Text), 1234567, TextExtensions.TEXTVAR(5, NumberFormatOptions.SHOW_SIGN)));
			// A null argument leaves {0} as written, while 7 is put in inside the link attribute.
			Assert.Equal("{0} <link=\"7\">x</link>", Eval("{0} <link=\"{1}\">x</link>", null, 7));
			// Choice by keyed index, true/false, meta
			Text.AddText("TEXT_CHOICE", "<choice_N>zero<or>one<end>");
			// The argument keyed N has the value 1, so the second option is chosen.
			Assert.Equal("one", Str("TEXT_CHOICE".TEXTVAR(Text).AddArgumentWithKey(1, "N")));
			// true gives yes, 0 and "" give no, and with no argument at all the markup is left as
			// it is.
			Assert.Equal("yes no no <true_0>yes<false>no<end>", Eval("<true_0>yes<false>no<end>", true) + " " + Eval("<true_0>yes<false>no<end>", 0) + " " + Eval("<true_0>yes<false>no<end>", "") + " " + Eval("<true_0>yes<false>no<end>"));
			string zMeta = "<if_meta_0=female>She<if_meta=SINGULAR>One<default_meta>They<end>";
			// The female gender matches the first test, the number 1 counts as singular, and 2
			// falls to the default.
			Assert.Equal("She One They", Eval(zMeta, "Ada".TEXTVAR(TextGenderType.FEMALE)) + " " + Eval(zMeta, 1) + " " + Eval(zMeta, 2));
			// Predicates: first true test wins, else the default; an unknown predicate takes the default
			Text.TextEntryGlobals.AddPredicate("is", (zInput, zTest) => zInput == zTest);
			// The bare <p=y> test uses the same predicate and argument as the first test, so "y"
			// gives Y.
			string zPredicate = "<p.is.0=x>X<p=y>Y<else>Z<end>";
			Assert.Equal("X Y Z Z", Eval(zPredicate, "x") + " " + Eval(zPredicate, "y") + " " + Eval(zPredicate, "q") + " " + Eval("<p.nope.0=x>X<else>Z<end>", "x"));
			// Random: the same argument always picks the same option
			string zRandom = Eval("<random_0>a<or>b<or>c<end>", 42);
			Assert.Contains(zRandom, new[] { "a", "b", "c" });
			// The same argument gives the same option each time it is evaluated.
			Assert.Equal(zRandom, Eval("<random_0>a<or>b<or>c<end>", 42));
			// Text arguments pick the same options on every run
			Assert.Equal("acbcc", string.Concat(new[] { "Ada", "Bo", "Cy", "Di", "Ed" }.Select(zName => Eval("<random_0>a<or>b<or>c<end>", zName))));
			// Capitalization leaves markup and text outside the tag alone
			Assert.Equal("aB Cd ef <B>x", Eval("a<uppercase>{0}<end> <sentencecase>{1}<end> <lowercase><B>X<end>", "b", "cd ef"));
		}

		[Fact]
		public void HelpLinksBecomeHelpText()
		{
			Infos pInfos = mpGame.infos();
			// Terrains 1 and 4 get display names, which are the names shown inside the links
			// below.
			pInfos.maTerrains[1].mName = CoreGame.AddText(mpGame, "TEXT_TERRAIN_LUSH", "Lush");
			pInfos.maTerrains[4].mName = CoreGame.AddText(mpGame, "TEXT_TERRAIN_DESERT", "Desert");
			pInfos.maGlobalsInts.Add(new InfoGlobalsInt { mzType = "BONUS", miValue = 25 });
			pInfos.maGlobalsInts.Add(new InfoGlobalsInt { mzType = "MALUS", miValue = -10 });
			HelpLinkParser pParser = new HelpLinkParser(mpGame.modSettings(), null);
			// Constructing the parser makes it HelpLinkParser.Instance.
			Assert.Same(pParser, HelpLinkParser.Instance);

			string zLink = pParser.GetHelpLink("TERRAIN_LUSH");
			Assert.EndsWith(">Lush</link>", zLink);
			// The link data names the terrain help page and index 1, and the visible text is the
			// terrain's name.
			Assert.StartsWith("<link=\"HELP_LINK,HELP_TERRAIN,1", zLink);
			// An unknown name gives null, and so does null input.
			Assert.Null(pParser.GetHelpLink("NO_SUCH"));
			Assert.Null(pParser.ParseXmlHelpLinkTags(null));

			// Known links (any case) become links, unknown ones stay; a link inside a link is plain text.
			Assert.Equal("See " + zLink + " and " + zLink + ", link(NO_SUCH) +25% -10% 25 int(NOPE)",
				pParser.ParseXmlHelpLinkTags("See link(TERRAIN_LUSH) and link(terrain_lush), link(NO_SUCH) modifier(BONUS) modifier(MALUS) int(BONUS) int(NOPE)"));
			Ixretec.SystemCore.StringBuilder pText = new Ixretec.SystemCore.StringBuilder().Append("<link=\"x\">on link(TERRAIN_LUSH)</link>");
			// A link tag inside text that is already a link becomes the plain name and not a
			// nested link.
			Assert.Equal("<link=\"x\">on Lush</link>", mpGame.HelpText.replaceTextLinks(pText).ToString());
			// Tags close together, each replaced by its shorter name, are all replaced.
			Assert.Equal("<link=\"x\">Lush Desert</link>", pParser.ParseXmlHelpLinkTags("<link=\"x\">link(TERRAIN_LUSH) link(TERRAIN_DESERT)</link>"));
		}
	}
}
