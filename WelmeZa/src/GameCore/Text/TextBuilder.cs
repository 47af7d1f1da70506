/*
 * Composes localized TextVariable fragments into formatted text. The text is either line-broken
 * top-level entries or nested lists whose separators, bullets and indents depend on a ScopeType.
 * Builders come from a per-thread pool: the caller-facing root owns the committed output and a
 * stack of builders with open scopes, while each nested scope lives in a chained subScopeBuilder
 * that shares the root. Add calls go to the root and then down the chain to the innermost open
 * scope, and EndScope folds each finished list back into its parent. Scopes close innermost-first
 * by disposing the TextBuilderScope handles, after which ToTextVariable, ProfiledToString or
 * StringBuilder read the result and Dispose returns the builder to the pool.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	public class TextBuilder : IDisposable
	{
		/// <summary>
		/// True only between Init and Dispose; every public member asserts it, so a builder used
		/// after it went back to the pool is caught.
		/// </summary>
		private bool _initialized;
		private bool _disposed;

		/// <summary>
		/// Picks which text keys join, wrap and indent a scope's items; NONE marks a builder with
		/// no open scope of its own, and CUSTOM reads its keys from ScopeArgs instead of the
		/// switches below.
		/// </summary>
		public enum ScopeType
		{
			NONE = -1,
			COMMA = 0,
			COMMA_AND = 1,
			COMMA_OR = 2,
			NOT_COMMA_AND = 3,
			BULLET = 4,
			INDENT = 5,
			DOUBLE_INDENT = 6,
			INDENTED_BULLET = 7,
			/// <summary>
			/// NO_ENTRY_REPEAT and SINGLE_ENTRY fall to the default null key in every separator
			/// switch below; SINGLE_ENTRY also makes Add drop items once one is counted.
			/// </summary>
			NO_ENTRY_REPEAT = 8,
			SINGLE_ENTRY = 9,
			CUSTOM = 10,
		};

		private TextManager textManager;

		/// <summary>
		/// Root-level text already joined with line breaks; the newest top-level item waits in
		/// prevScopeItem until the next one arrives.
		/// </summary>
		private TextVariable outputVariable;
		/// <summary>
		/// Set by the first commit into output, so later commits write nothing more.
		/// </summary>
		private bool outputAppended;
		/// <summary>
		/// Remembers that the first top-level item was added with skipSeparator, which suppresses
		/// the leading "&lt;br&gt;" when appending to a non-empty output.
		/// </summary>
		private bool firstItemSkipNewLine;
		/// <summary>
		/// Render target, either supplied by the caller or fetched from CollectionCache on the
		/// first commit.
		/// </summary>
		private StringBuilder output;
		private bool releaseOutput; // Should only be set to true if TextBuilder owns the output StringBuilder and not the caller.
		/// <summary>
		/// Items counted in this builder's own open scope; top-level adds never change it.
		/// </summary>
		private int scopeItemCount = 0;
		/// <summary>
		/// Only the root's value is read, through NumItemsAdded.
		/// </summary>
		private int rootTotalAddCount = 0;
		/// <summary>
		/// Items of the open scope joined so far, except the held-back newest one; after EndScope
		/// it holds the finished list.
		/// </summary>
		private TextVariable scopeBuilder;
		/// <summary>
		/// Newest item, held back so EndScope can choose the two-item or last-item separator;
		/// outside scopes it is the top-level item not yet folded into outputVariable.
		/// </summary>
		private TextVariable prevScopeItem;
		/// <summary>
		/// The item as passed in, before any encapsulation.
		/// </summary>
		private TextVariable lastItemAdded;
		/// <summary>
		/// Set by NewLine and cleared by Add; it makes the next AddWithParenthesis start a new
		/// entry.
		/// </summary>
		private bool prevItemNewline;

		/// <summary>
		/// Settings of this builder's own scope; all the key properties below read from it, and
		/// scopeType NONE here means no open scope.
		/// </summary>
		private ScopeArgs _args;
		private ScopeType scopeType { get { return _args.scopeType; } }

		/// <summary>
		/// Points to itself on the root; children share the root so Add, NewLine and the scope
		/// stack are always reached through it.
		/// </summary>
		private TextBuilder rootBuilder;
		/// <summary>
		/// Child that holds the next nested scope; it is reused until its scope ends.
		/// </summary>
		private TextBuilder subScopeBuilder;
		/// <summary>
		/// Only the root creates one; it lists the builders with open scopes, outermost first.
		/// </summary>
		private List<TextBuilder> builderStack = null;

		public TextBuilder LeafBuilder
		{
			get
			{
				// Reads this builder's own stack, which only the root owns; the last entry is the
				// builder holding the innermost open scope.
				return builderStack.Count == 0 ? this : builderStack[builderStack.Count - 1];
			}
		}

		public ScopeType GetScopeType
		{
			get
			{
				return scopeType;
			}
		}

		/// <summary>
		/// Key wrapped around each single item of this scope before outer wrapping: the bullet key
		/// for both bullet types, the custom eachItem, otherwise none.
		/// </summary>
		private string ItemEncapsulatorTextType
		{
			get
			{
				IxretecAssert.Assert(scopeType != ScopeType.NONE, "");

				switch (scopeType)
				{
					case ScopeType.BULLET:
					case ScopeType.INDENTED_BULLET:
						return "TEXT_HELPTEXT_BULLET_LIST_BUILDER_FIRST";

					case ScopeType.CUSTOM:
						return _args.eachItem;

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Key this scope applies to every item of any scope nested inside it (see
		/// EncapsulateItem); this is how INDENT and INDENTED_BULLET indent whole sub-lists.
		/// </summary>
		private string AccumulativeEncapsulatorTextType
		{
			get
			{
				switch (scopeType)
				{
					case ScopeType.INDENT:
						return "TEXT_HELPTEXT_INDENT";

					case ScopeType.DOUBLE_INDENT:
						return "TEXT_HELPTEXT_DOUBLE_INDENT";

					case ScopeType.INDENTED_BULLET:
						return "TEXT_HELPTEXT_INDENT";

					case ScopeType.CUSTOM:
						return _args.accumulativeEachItem;

					default:
						return null;
				}
			}
		}
		/// <summary>
		/// When false, EncapsulateItem stops walking the stack at this builder, so outer indents do
		/// not wrap comma-style items one by one; EndScope wraps the finished list once instead
		/// when the parent takes it.
		/// </summary>
		private bool AllowAccumulativeEncapsulator
		{
			get
			{
				switch (scopeType)
				{
					case ScopeType.COMMA:
					case ScopeType.COMMA_AND:
					case ScopeType.COMMA_OR:
					case ScopeType.NOT_COMMA_AND:

					return false;

					case ScopeType.CUSTOM:
					return _args.allowAccumulative;

					default:
					return true;
				}
			}
		}

		private string ItemPrefixTextType
		{
			get
			{
				IxretecAssert.Assert(scopeType != ScopeType.NONE, "");

				switch (scopeType)
				{
					case ScopeType.NOT_COMMA_AND:

						return "TEXT_HELPTEXT_NOT_SINGLE";

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Joins items while the list grows; Add uses it when a third or later item arrives.
		/// </summary>
		private string ItemSeparatorTextType
		{
			get
			{
				IxretecAssert.Assert(scopeType != ScopeType.NONE, "");

				switch (scopeType)
				{
					case ScopeType.COMMA:

						return "TEXT_HELPTEXT_COMMA_SPACE_TWO";

					case ScopeType.COMMA_AND:

						return "TEXT_HELPTEXT_COMMA_SPACE_TWO";

					case ScopeType.COMMA_OR:

						return "TEXT_HELPTEXT_COMMA_SPACE_TWO";

					case ScopeType.NOT_COMMA_AND:

						return "TEXT_HELPTEXT_NOT_COMMA_SPACE_TWO";

					case ScopeType.BULLET:
					case ScopeType.INDENT:
					case ScopeType.DOUBLE_INDENT:
					case ScopeType.INDENTED_BULLET:
						return "TEXT_HELPTEXT_NEWLINE_CONCAT_TWO";

					case ScopeType.CUSTOM:
						return _args.separator;

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Used only when a scope ends with exactly two items, so a two-item list can use a
		/// different key than the last-item form.
		/// </summary>
		private string TwoItemSeparatorTextType
		{
			get
			{
				IxretecAssert.Assert(scopeType != ScopeType.NONE, "");

				switch (scopeType)
				{
					case ScopeType.COMMA:

						return "TEXT_HELPTEXT_COMMA_SPACE_TWO";

					case ScopeType.COMMA_AND:

						return "TEXT_HELPTEXT_AND_TWO";

					case ScopeType.COMMA_OR:

						return "TEXT_HELPTEXT_OR_TWO";

					case ScopeType.NOT_COMMA_AND:

						return "TEXT_HELPTEXT_NOT_COMMA_AND_TWO";

					case ScopeType.BULLET:
					case ScopeType.INDENT:
					case ScopeType.DOUBLE_INDENT:
					case ScopeType.INDENTED_BULLET:
						return "TEXT_HELPTEXT_NEWLINE_CONCAT_TWO";

					case ScopeType.CUSTOM:
						return _args.twoItemSeparator;

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Joins the held-back final item to the rest when a scope ends with three or more items.
		/// </summary>
		private string LastItemSeparatorTextType
		{
			get
			{
				IxretecAssert.Assert(scopeType != ScopeType.NONE, "");

				switch (scopeType)
				{
					case ScopeType.COMMA:

						return "TEXT_HELPTEXT_COMMA_SPACE_TWO";

					case ScopeType.COMMA_AND:

						return "TEXT_HELPTEXT_COMMA_AND_TWO";

					case ScopeType.COMMA_OR:

						return "TEXT_HELPTEXT_COMMA_OR_TWO";

					case ScopeType.NOT_COMMA_AND:

						return "TEXT_HELPTEXT_NOT_COMMA_AND_TWO";

					case ScopeType.BULLET:
					case ScopeType.INDENT:
					case ScopeType.DOUBLE_INDENT:
					case ScopeType.INDENTED_BULLET:
						return "TEXT_HELPTEXT_NEWLINE_CONCAT_TWO";

					case ScopeType.CUSTOM:
						return _args.lastItemSeparator;

					default:
						return null;
				}
			}
		}

		public int ItemCount
		{
			get
			{
				IxretecAssert.Assert(_initialized, 
				                    "[TextBuilder] Accessing ItemCount on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
				// Recurses down the child chain, so the count is that of the innermost open scope.
				if (subScopeBuilder != null && subScopeBuilder.scopeType != ScopeType.NONE)
				{
					return subScopeBuilder.ItemCount;
				}
				else
				{
					return scopeItemCount;
				}
			}
		}

		public int NumItemsAdded
		{
			get
			{
				IxretecAssert.Assert(_initialized, 
				                    "[TextBuilder] Accessing NumItemsAdded on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
				// Counts every Add the root processes. That includes each public Add or AddTEXT
				// made through any builder of the chain, each break NewLine inserts, and the
				// root's own insertion of a finished outer scope and its insertBeforeScopeText.
				// AddWithParenthesis is not counted.
				return rootBuilder.rootTotalAddCount;
			}
			
		}

		public bool HasContent
		{
			get
			{
				IxretecAssert.Assert(_initialized, 
				                    "[TextBuilder] Accessing HasContent on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
				// Checks held, accumulated and committed text at this level, then the open child
				// scope recursively.
				if ((prevScopeItem != null && !prevScopeItem.IsNullOrEmpty()) || (scopeBuilder != null && !scopeBuilder.IsNullOrEmpty()) || (outputVariable != null && !outputVariable.IsNullOrEmpty()))
				{
					return true;
				}
				
				return (subScopeBuilder != null && subScopeBuilder.scopeType != ScopeType.NONE && subScopeBuilder.HasContent);
			}
		}

		public TextVariable LastItemAdded
		{
			get
			{
				IxretecAssert.Assert(_initialized, 
				                    "[TextBuilder] Accessing LastItemAdded on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
				return rootBuilder.lastItemAdded;
			}
		}

		public bool NoRepeatScope
		{
			get
			{
				return scopeType == ScopeType.NO_ENTRY_REPEAT;
			}
		}

		const int WARNING_ALLOCS = 50000;

		/// <summary>
		/// One pool per thread, created lazily by Pool, so builders are never shared across threads
		/// through it.
		/// </summary>
		[ThreadStatic] private static ReleasePool<TextBuilder> pool;

		private TextBuilder()
		{

		}

		/// <summary>
		/// Resets every field because pooled instances are reused; a null rootBuilder makes this
		/// builder its own root.
		/// </summary>
		private void Init(TextManager textManager, TextBuilder rootBuilder, StringBuilder output)
		{
			IxretecAssert.Assert(textManager != null, "");

			_initialized = true;
			_disposed = false;

			this.textManager = textManager;

			outputVariable = null;
			outputAppended = false;
			firstItemSkipNewLine = false;
			this.output = output;
			releaseOutput = false;
			scopeItemCount = 0;
			rootTotalAddCount = 0;
			scopeBuilder = null;
			prevScopeItem = null;
			lastItemAdded = null;
			prevItemNewline = false;
			_args = ScopeArgs.CreateArgs(ScopeType.NONE);
			this.rootBuilder = rootBuilder ?? this;
			subScopeBuilder = null;
			builderStack = null;
		}
		/// <summary>
		/// Dispose(false) still commits and drops references, but it skips returning the instance
		/// to the pool.
		/// </summary>
		~TextBuilder()
		{
			Dispose(false);
		}

		public StringBuilder StringBuilder
		{
			get
			{
				IxretecAssert.Assert(_initialized, 
				                    "[TextBuilder] Accessing StringBuilder on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
				// Renders pending text into output before handing it out; because the commit runs
				// once, content added afterwards is not written to it.
				CommitContentsToOutputStringBuilder();
				return output;
			}
		}

		private void CommitPrevItem()
		{
			// Folds the held top-level item into outputVariable with CONCAT_TWO and no break; the
			// break is added later by Add when the next item arrives.
			if (rootBuilder == this)
			{
				if (prevScopeItem != null)
				{
					if (outputVariable != null)
					{
						outputVariable = TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_TWO", textManager, outputVariable, prevScopeItem);
					}
					else
					{
						outputVariable = prevScopeItem;
					}
				}
				// On a child this only discards the held item; BeginScope resets it anyway.
				prevScopeItem = null;
			}
		}

		/// <summary>
		/// Fetches an owned StringBuilder from the cache when none was supplied and marks it for
		/// release in Dispose.
		/// </summary>
		private void CommitContentsToOutputStringBuilder()
		{
			if (output == null)
			{
				output = CollectionCache.GetStringBuilder();
				releaseOutput = true;
			}

			if (!outputAppended)
			{
				outputAppended = true;

				// Separates this text from whatever the caller's StringBuilder already holds,
				// unless the first item asked to skip the separator.
				if (!firstItemSkipNewLine && output.Length > 0) 	output.Append("<br>");
				if (outputVariable != null) 						textManager.TEXT(output, outputVariable);
				if (prevScopeItem != null) 							textManager.TEXT(output, prevScopeItem);
			}
		}

		public TextVariable ToTextVariable()
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling ToTextVariable on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
			IxretecAssert.Assert(scopeType == ScopeType.NONE, 
			                    "[TextBuilder] Retrieving output TextVariable while still in a TextBuilderScope. Retrieve after the scope is ended");

			// Combines committed and held text without touching output, so it can be called
			// repeatedly.
			if (prevScopeItem != null)
			{
				if (outputVariable != null)
				{
					return TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_TWO", textManager, outputVariable, prevScopeItem);
				}
				else
				{
					return prevScopeItem;
				}
			}

			// With nothing added, it returns an empty TextVariable rather than null.
			return outputVariable ?? TextExtensions.TEXTVAR("");
		}

		public string ProfiledToString()
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling ProfiledToString on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
			IxretecAssert.Assert(scopeType == ScopeType.NONE, 
			                    "[TextBuilder] Calling ProfiledToString() while still in a TextBuilderScope. Call after the scope is ended");

			// Without an output StringBuilder, it renders into a temporary one, so no owned output
			// is created and the once-only commit is not used up.
			if (output == null)
			{
				using (var scope = CollectionCache.GetStringBuilderScoped())
				{
					if (outputVariable != null) textManager.TEXT(scope.Value, outputVariable);
					if (prevScopeItem != null) textManager.TEXT(scope.Value, prevScopeItem);

					return StringUtilities.ProfiledToString(scope.Value);
				}
			}
			else
			{
				CommitContentsToOutputStringBuilder();

				return StringUtilities.ProfiledToString(output);
			}
		}

		/// <summary>
		/// All settings of one scope; the text keys only matter for CUSTOM, since the other types
		/// pick their keys in the switches above.
		/// </summary>
		public struct ScopeArgs
		{
			public ScopeType scopeType;
			public string separator;
			public string eachItem;
			public string accumulativeEachItem;
			public bool allowAccumulative;
			public string twoItemSeparator;
			public string lastItemSeparator;
			public TextVariable surroundingText;
			public TextVariable emptyScopeText;
			public TextVariable singleItemOverrideSurroundingText;
			public TextVariable insertBeforeScopeText;

			public string scopeKey;
			public string scopeCountKey;
			
			/// <summary>
			/// scopeKey and scopeCountKey are the argument names under which EndScope hands the
			/// finished list and its item count to surroundingText.
			/// </summary>
			public static ScopeArgs CreateArgs(ScopeType scopeType, 
				TextVariable surroundingText = null, TextVariable emptyScopeText = null, TextVariable singleItemOverrideSurroundingText = null, TextVariable insertBeforeScopeText = null, 
				string scopeKey = "LIST", string scopeCountKey = "LIST-COUNT") => new ScopeArgs
				{
					scopeType = scopeType,
					separator = null, eachItem = null, accumulativeEachItem = null, allowAccumulative = true, twoItemSeparator = null, lastItemSeparator = null, 
					surroundingText = surroundingText, emptyScopeText = emptyScopeText, singleItemOverrideSurroundingText = singleItemOverrideSurroundingText, insertBeforeScopeText = insertBeforeScopeText,
					scopeKey = scopeKey, scopeCountKey = scopeCountKey,
				};

			
			public static ScopeArgs CreateCustomArgs(string separator, string eachItem = null, string accumulativeEachItem = null, bool allowAccumulative = true, string twoItemSeparator = null, string lastItemSeparator = null, 
				TextVariable surroundingText = null, TextVariable emptyScopeText = null, TextVariable singleItemOverrideSurroundingText = null, TextVariable insertBeforeScopeText = null,
				string scopeKey = "LIST", string scopeCountKey = "LIST-COUNT")
			{
				IxretecAssert.Assert(separator != null, "[TextBuilder] Custom list must define a non-null separator type");
				// twoItemSeparator and lastItemSeparator fall back to separator, so a custom list
				// given only a separator joins every pair the same way.
				return new ScopeArgs
				{
					scopeType = ScopeType.CUSTOM,
					separator = separator, eachItem = eachItem, accumulativeEachItem = accumulativeEachItem, allowAccumulative = allowAccumulative, twoItemSeparator = twoItemSeparator ?? separator, lastItemSeparator = lastItemSeparator ?? separator, 
					surroundingText = surroundingText, emptyScopeText = emptyScopeText, singleItemOverrideSurroundingText = singleItemOverrideSurroundingText, insertBeforeScopeText = insertBeforeScopeText,
					scopeKey = scopeKey, scopeCountKey = scopeCountKey,
				};
			}
		}

		/// <summary>
		/// Opens a scope whose result is wrapped in surroundingText, keeping this builder's current
		/// style. With no open scope it starts a custom newline-separated list, for CUSTOM it
		/// copies every key, and otherwise it reuses the same ScopeType.
		/// </summary>
		public TextBuilderScope SurroundWith(TextVariable surroundingText, TextVariable emptyScopeText = null, TextVariable singleItemOverrideSurroundingText = null, string scopeKey = "LIST", string scopeCountKey = "LIST-COUNT")
		{
			if (scopeType == ScopeType.NONE)
			{
				return BeginScope("TEXT_HELPTEXT_NEWLINE_CONCAT_TWO", null, null, true, null, null, surroundingText, emptyScopeText, singleItemOverrideSurroundingText, null, scopeKey, scopeCountKey);
			}
			if (scopeType == ScopeType.CUSTOM)
			{
				return BeginScope(_args.separator, _args.eachItem, _args.accumulativeEachItem, _args.allowAccumulative, _args.twoItemSeparator, _args.lastItemSeparator, surroundingText, emptyScopeText, singleItemOverrideSurroundingText, null, scopeKey, scopeCountKey);
			}
			return BeginScope(GetScopeType, surroundingText, emptyScopeText, singleItemOverrideSurroundingText, null, scopeKey, scopeCountKey);
		}

		/// <summary>
		/// A builder holds at most one open scope of its own. A further BeginScope is passed to its
		/// child, created from the pool on first need, so each nesting level is one link of the
		/// subScopeBuilder chain and one entry on the root's stack.
		/// </summary>
		private void BeginScope(ScopeArgs args)
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling BeginScope on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");

			if (scopeType == ScopeType.NONE)
			{
				// Keeps the held top-level item in outputVariable before prevScopeItem is reset
				// for the scope; only the root has such an item.
				CommitPrevItem();

				_args = args;

				scopeItemCount = 0;
				scopeBuilder = null;
				prevScopeItem = null;
				
				if (rootBuilder.builderStack == null)
				{
					rootBuilder.builderStack = CollectionCache.GetList<TextBuilder>();
				}
				rootBuilder.builderStack.Add(this);
			}
			else
			{
				if (subScopeBuilder == null) subScopeBuilder = GetTextBuilder(textManager, rootBuilder);
				subScopeBuilder.BeginScope(args);
			}
		}

		public TextBuilderScope BeginScope(ScopeType scopeType, TextVariable surroundingText = null, TextVariable emptyScopeText = null, TextVariable singleItemOverrideSurroundingText = null, TextVariable insertBeforeScopeText = null, string scopeKey = "LIST", string scopeCountKey = "LIST-COUNT")
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling BeginScope on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
			IxretecAssert.Assert(scopeType != ScopeType.CUSTOM, "[TextBuilder] Cannot begin a new scope with ScopeType.CUSTOM, use overloaded BeginScope method to create a custom scope");

			// NONE opens nothing and returns a handle whose Dispose does nothing.
			if (scopeType == ScopeType.NONE) return TextBuilderScope.Empty;

			var args = ScopeArgs.CreateArgs(scopeType, surroundingText, emptyScopeText, singleItemOverrideSurroundingText, insertBeforeScopeText, scopeKey, scopeCountKey);

			BeginScope(args);

			// The handle records the args of whichever builder is now on top of the stack, which
			// is the scope just opened.
			return new TextBuilderScope(LeafBuilder);
		}

		public TextBuilderScope BeginScope(string separator, string eachItem = null, string accumulativeEachItem = null, bool allowAccumulative = true, string twoItemSeparator = null, string lastItemSeparator = null, 
			TextVariable surroundingText = null, TextVariable emptyScopeText = null, TextVariable singleItemOverrideSurroundingText = null, TextVariable insertBeforeScopeText = null,
			string scopeKey = "LIST", string scopeCountKey = "LIST-COUNT")
		{
			IxretecAssert.Assert(_initialized, "[TextBuilder] Calling BeginScope on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");

			var args = ScopeArgs.CreateCustomArgs(separator, eachItem, accumulativeEachItem, allowAccumulative, twoItemSeparator, lastItemSeparator, 
				surroundingText, emptyScopeText, singleItemOverrideSurroundingText, insertBeforeScopeText, scopeKey, scopeCountKey);

			BeginScope(args);

			return new TextBuilderScope(LeafBuilder);
		}

		public TextBuilder NewLine(bool ignoreEmpty = true)
		{
			// Breaks always go through the root, which forwards them to the innermost open scope;
			// the root is called with the default ignoreEmpty.
			if (rootBuilder != this)
			{
				rootBuilder.NewLine();
				return rootBuilder;
			}

			// With ignoreEmpty true (the default) the break is always added; with false it is
			// added only when the innermost open scope already has items.
			if (ignoreEmpty || ItemCount > 0)		Add(TextExtensions.TEXTVAR("<br>"), false, false);
			prevItemNewline = true;

			return this;
		}

		public TextBuilder AddWithParenthesis(string item) => AddWithParenthesis(TextExtensions.TEXTVAR(item));
		public TextBuilder AddWithParenthesis(TextVariable item)
		{
			IxretecAssert.Assert(_initialized, "[TextBuilder] Calling AddWithParenthesis on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");

			if (scopeType != ScopeType.NONE)
			{
				if (subScopeBuilder != null && subScopeBuilder.scopeType != ScopeType.NONE)
				{
					return subScopeBuilder.AddWithParenthesis(item);
				}
			}

			// Starts a new entry when nothing is held or right after NewLine. Otherwise the
			// parenthesized text is appended to the held entry, so Add(A) followed by
			// AddWithParenthesis(B) yields one entry built from A and B.
			if (prevScopeItem == null || prevItemNewline)
			{
				// Counted only when nothing was held.
				if (prevScopeItem == null && scopeType != ScopeType.NONE) scopeItemCount++;
				prevScopeItem = TextExtensions.TEXTVAR("TEXT_HELPTEXT_ENCLOSED_PARENTHESIS", textManager, item);
				if (scopeType != ScopeType.NONE)
				{
					prevScopeItem = EncapsulateItem(prevScopeItem);
				}
				lastItemAdded = TextExtensions.TEXTVAR("TEXT_HELPTEXT_ENCLOSED_PARENTHESIS", textManager, item); 
			}
			else
			{
				prevScopeItem = TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_ENCLOSED_PARENTHESIS", textManager, prevScopeItem ?? TextExtensions.TEXTVAR(""), item); 
				lastItemAdded = TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_ENCLOSED_PARENTHESIS", textManager, lastItemAdded ?? TextExtensions.TEXTVAR(""), item); 
			}

			return this;
		}

		public TextBuilder AddTEXT(string textType, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null, bool skipSeparator = false) => Add(TextExtensions.TEXTVAR(textType, textManager, argument0, argument1, argument2, argument3), skipSeparator);
		public TextBuilder AddTEXT(string textType, List<TextVariable> arguments, bool skipSeparator = false) => Add(TextExtensions.TEXTVAR(textType, textManager, arguments), skipSeparator);
		public TextBuilder AddTEXT(TextType textType, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null, bool skipSeparator = false) => Add(TextExtensions.TEXTVAR(textType, textManager, argument0, argument1, argument2, argument3), skipSeparator);
		public TextBuilder AddTEXT(TextType textType, List<TextVariable> arguments, bool skipSeparator = false) => Add(TextExtensions.TEXTVAR(textType, textManager, arguments), skipSeparator);
		public TextBuilder Add(TextVariable item = null, bool skipSeparator = false) => Add(item, skipSeparator, true);
		public TextBuilder Add(string item = null, bool skipSeparator = false) => Add(TextExtensions.TEXTVAR(item), skipSeparator, true);

		/// <summary>
		/// callOnRoot sends public adds to the root, which then routes them down; internal adds
		/// pass false to add straight into this builder's level.
		/// </summary>
		private TextBuilder Add(TextVariable originalItem, bool skipSeparator, bool callOnRoot, bool skipEncapsulate = false)
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling Add on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");

			// SINGLE_ENTRY checks the innermost count, so a second item is dropped before it
			// reaches the root.
			if (scopeType == ScopeType.SINGLE_ENTRY && ItemCount >= 1) return this;

			if (callOnRoot && rootBuilder != this)
			{
				rootBuilder.Add(originalItem, skipSeparator, true, skipEncapsulate);
				return rootBuilder;
			}

			if (rootBuilder == this)
			{
				rootBuilder.rootTotalAddCount++;
			}

			// Recorded at every level the item passes through, so the root and the scope that
			// keeps the item both have it for LastItemAdded and the single-item override.
			lastItemAdded = originalItem;
			prevItemNewline = false;

			if (scopeType != ScopeType.NONE)
			{
				if (subScopeBuilder != null && subScopeBuilder.scopeType != ScopeType.NONE)
				{
					subScopeBuilder.Add(originalItem, skipSeparator, false, skipEncapsulate: skipEncapsulate);
				}
				else 
				{
					// Appends to the held entry without encapsulation or counting, so the fragment
					// becomes part of the same list item.
					if (skipSeparator && prevScopeItem != null)
					{
						prevScopeItem = TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_TWO", textManager, prevScopeItem, originalItem);
						return this;
					}

					if (!skipEncapsulate)
					{
						originalItem = EncapsulateItem(originalItem);
					}

					// Items run one step behind: adding A, B, C leaves scopeBuilder=A and prev=B
					// after B, then scopeBuilder=ItemSeparator(A,B) and prev=C after C. EndScope
					// then joins C with the last-item key.
					if (prevScopeItem != null)
					{
						if (scopeItemCount == 1)
						{
							scopeBuilder = prevScopeItem;
						}
						else
						{
							scopeBuilder = TextExtensions.TEXTVAR(ItemSeparatorTextType, textManager, scopeBuilder, prevScopeItem);
						}
					}
					prevScopeItem = originalItem;

					scopeItemCount++;
				}
			}
			else
			{
				// Top-level items are joined by "<br>" one step late. Adding A, B, C gives
				// outputVariable "A<br>B<br>" with C held, and skipSeparator on C would instead
				// merge C into the held B.
				if (prevScopeItem == null && outputVariable == null)
				{
					prevScopeItem = originalItem;
					firstItemSkipNewLine = skipSeparator;
				}
				else if (skipSeparator && prevScopeItem != null)
				{
					prevScopeItem = TextExtensions.TEXTVAR("TEXT_HELPTEXT_CONCAT_TWO", textManager, prevScopeItem, originalItem);
				}
				else if (outputVariable == null)
				{
					outputVariable = skipSeparator ? prevScopeItem : TextExtensions.QUICKTEXTVAR("{0}<br>", textManager, prevScopeItem);
					prevScopeItem = originalItem;
				}
				else if (prevScopeItem == null)
				{
					if (!skipSeparator)
					{
						outputVariable = TextExtensions.QUICKTEXTVAR("{0}<br>", textManager, outputVariable);
					}

					prevScopeItem = originalItem;
				}
				else
				{
					outputVariable = TextExtensions.QUICKTEXTVAR(skipSeparator ? "{0}{1}" : "{0}{1}<br>", textManager, outputVariable, prevScopeItem);
					prevScopeItem = originalItem;
				}
			}

			return this;
		}

		/// <summary>
		/// Wraps the item with this scope's own key, then walks the stack from innermost outward,
		/// applying each accumulative key until a builder that disallows it. With stack [INDENT,
		/// BULLET] an item gets the bullet key, then the indent key. With [INDENT, COMMA] the walk
		/// stops at COMMA, and the finished comma list gets the indent once when the parent adds
		/// it.
		/// </summary>
		private TextVariable EncapsulateItem(TextVariable item)
		{
			if (!string.IsNullOrEmpty(ItemEncapsulatorTextType))
			{
				item = TextExtensions.TEXTVAR(ItemEncapsulatorTextType, textManager, item);
			}

			if (rootBuilder.builderStack == null || rootBuilder.builderStack.Count == 0)
			{
				return item;
			}

			var currentItem = item;

			for (int builderStackIndex = rootBuilder.builderStack.Count - 1; builderStackIndex >= 0; builderStackIndex--)
			{
				var builder = rootBuilder.builderStack[builderStackIndex];

				if (builder.AllowAccumulativeEncapsulator)
				{
					if (!string.IsNullOrEmpty(builder.AccumulativeEncapsulatorTextType))
					{
						currentItem = TextExtensions.TEXTVAR(builder.AccumulativeEncapsulatorTextType, textManager, currentItem);
					}
				}
				else
				{
					break;
				}
			}

			return currentItem;
		}

		/// <summary>
		/// Ends the innermost open scope. It returns true when this builder's own scope closed and
		/// false when only a nested one did, which tells the parent whether to collect this
		/// builder's list.
		/// </summary>
		private bool EndScope()
		{
			IxretecAssert.Assert(_initialized, "[TextBuilder] Calling EndScope on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");
			IxretecAssert.Assert(scopeType != ScopeType.NONE, "[TextBuilder] Called EndScope() too many times. There must be a call to BeginScope() for every EndScope()");

			if (subScopeBuilder != null && subScopeBuilder.scopeType != ScopeType.NONE)
			{
				// Read before the child's EndScope resets its scopeType, since the property
				// depends on it.
				var encapsulate = subScopeBuilder.AllowAccumulativeEncapsulator;
				if (subScopeBuilder.EndScope())
				{
					if (subScopeBuilder.scopeBuilder != null)
					{
						if (subScopeBuilder._args.insertBeforeScopeText != null)
						{
							Add(subScopeBuilder._args.insertBeforeScopeText, false, false);
						}

						// Skips re-encapsulating when the child allowed outer wrapping, because
						// its items were already wrapped through the stack; a child that stopped
						// the walk has its whole list wrapped here instead.
						Add(subScopeBuilder.scopeBuilder, false, false, encapsulate);
					}

					// Clearing first leaves the child nothing to render when Dispose commits; a
					// later nested BeginScope acquires a fresh child.
					subScopeBuilder.Clear();
					subScopeBuilder.Dispose();
					subScopeBuilder = null;
				}

				return false;
			}

			// An empty scope with no emptyScopeText contributes nothing at all, not even its
			// surrounding or insert-before text.
			if (scopeItemCount == 0)
			{
				if (_args.emptyScopeText == null)
				{
					_args.scopeType = ScopeType.NONE;
					rootBuilder.builderStack.RemoveAt(rootBuilder.builderStack.Count - 1);
					return true;
				}

				scopeBuilder = EncapsulateItem(_args.emptyScopeText);
			}
			else
			{
				// For two items scopeBuilder is still the first item; for three or more it holds
				// all but the held-back last one.
				if (scopeItemCount == 1)
				{
					scopeBuilder = prevScopeItem;
				}
				else if (scopeItemCount == 2)
				{
					scopeBuilder = TextExtensions.TEXTVAR(TwoItemSeparatorTextType, textManager, scopeBuilder, prevScopeItem);
				}
				else
				{
					scopeBuilder = TextExtensions.TEXTVAR(LastItemSeparatorTextType, textManager, scopeBuilder, prevScopeItem);
				}
			}

			prevScopeItem = null;

			TextVariable surroundingText = _args.surroundingText;

			// With at most one item, the override wraps the raw last item (or emptyScopeText),
			// without bullet or indent keys, and the insert-before text is dropped.
			if (scopeItemCount <= 1 && _args.singleItemOverrideSurroundingText != null)
			{
				surroundingText = _args.singleItemOverrideSurroundingText;
				scopeBuilder = scopeItemCount == 0 ? _args.emptyScopeText : lastItemAdded;
				_args.insertBeforeScopeText = null;
			}

			if (surroundingText != null)
			{
				// For example, three items give the surrounding text the joined list under "LIST"
				// and 3 under "LIST-COUNT" with the default keys.
				scopeBuilder = surroundingText
					.AddArgumentWithKey(scopeBuilder, _args.scopeKey)
					.AddArgumentWithKey(scopeItemCount, _args.scopeCountKey);
			}

			_args.scopeType = ScopeType.NONE;

			// Only the root adds its finished list to itself, and with its scope now NONE the list
			// enters the line-broken top-level path; a child leaves scopeBuilder for its parent's
			// EndScope to collect.
			if (rootBuilder == this)
			{
				if (_args.insertBeforeScopeText != null)
				{
					Add(_args.insertBeforeScopeText, false);
				}

				Add(scopeBuilder, false);
			}
			
			// For a child this pop happens before the parent's Add, so the parent's
			// EncapsulateItem no longer sees the finished scope.
			rootBuilder.builderStack.RemoveAt(rootBuilder.builderStack.Count - 1);
			return true;
		}

		/// <summary>
		/// Also empties the output StringBuilder and every nested child, but leaves the counters
		/// for the root and the commit flags unchanged.
		/// </summary>
		private void Clear()
		{
			_args = ScopeArgs.CreateArgs(ScopeType.NONE);
			scopeItemCount = 0;
			scopeBuilder = null;
			outputVariable = null;
			prevScopeItem = null;
			lastItemAdded = null;
			prevItemNewline = false;
			output?.Clear();
			subScopeBuilder?.Clear();
		}

		public void Dispose()
		{
			IxretecAssert.Assert(_initialized, 
			                    "[TextBuilder] Calling Dispose on uninitialized object. Make sure you only access TextBuilder objects within their using() scope");

			Dispose(true);
		}

		/// <summary>
		/// A second call does nothing. Pending text is rendered into output before references are
		/// dropped, so a caller-supplied StringBuilder receives the result on dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed) return;
			
			CommitContentsToOutputStringBuilder();
	
			// A caller-supplied StringBuilder stays with the caller; only one fetched by the
			// commit goes back to the cache.
			if (releaseOutput)
			{
				CollectionCache.ReleaseStringBuilder(ref output);
			}

			if (builderStack != null)
			{
				// Only the root ever creates a builderStack, so only the root hands one back.
				CollectionCache.ReleaseList(ref builderStack);
			}

			_args = ScopeArgs.CreateArgs(ScopeType.NONE);
			rootBuilder = null;
			output = null;
			outputVariable = null;
			textManager = null;
			scopeBuilder = null;
			prevScopeItem = null;
			lastItemAdded = null;
			subScopeBuilder = null;
			
			_disposed = true;
			_initialized = false;

			if (disposing)
			{
				subScopeBuilder?.Dispose();

				var self = this;
				// The instance returns to this thread's pool; GetTextBuilder calls Init again
				// before reuse.
				Pool.Release(ref self);
			}
		}

		/// <summary>
		/// Disposable handle for one scope. It always acts through the root, so disposing it ends
		/// whichever scope is innermost at that moment, and nested using blocks must be disposed
		/// innermost-first.
		/// </summary>
		public class TextBuilderScope : IDisposable
		{
			private TextBuilder _builder;
			private readonly bool _escape;
			private readonly ScopeArgs _initArgs;
			private TextBuilderScope _parentScope;

			public static TextBuilderScope Empty
				=> new TextBuilderScope(null, false, null);
			
			public TextBuilderScope(TextBuilder builder, bool escape = false, TextBuilderScope parent = null)
			{
				_builder = builder != null ? builder.rootBuilder : null;
				_escape = escape;
				_initArgs = ScopeArgs.CreateArgs(ScopeType.NONE);
				_parentScope = parent;

				if (_builder == null) return;
				
				// Captures the innermost scope's args: for a fresh handle the scope just begun,
				// for an escape the scope about to be ended.
				_initArgs = _builder.LeafBuilder._args;

				if (escape)
				{
					IxretecAssert.IsNotNull(parent, "[TextBuilder.TextBuilderScope] Must have parent if constructed with escape");
					// Ends the innermost scope at once, emitting its items into the enclosing
					// level.
					_builder.rootBuilder.EndScope();
				}
			}

			public void Dispose()
			{
				if (_builder == null) return;

				if (_escape)
				{
					// Reopens a scope with the captured args; it starts empty, since the earlier
					// items were emitted when the escape ended it.
					_builder.rootBuilder.BeginScope(_initArgs);
				}
				else
				{
					_builder.rootBuilder.EndScope();
				}

				_builder = null;
				_parentScope = null;
			}

			/// <summary>
			/// Adds made while the returned handle lives land in the enclosing level. For a bullet
			/// list inside an indent scope, Escape closes the bullet list and later adds go to the
			/// indent list. Disposing the handle then starts a new bullet list with the same
			/// settings.
			/// </summary>
			public TextBuilderScope Escape()
			{
				return new TextBuilderScope(_builder, true, this);
			}
		}

		private static ReleasePool<TextBuilder> Pool
		{
			get
			{
				if (pool == null)
				{
					// New instances are created only through the private constructor, so every
					// builder a caller gets comes from this pool.
					pool = new ReleasePool<TextBuilder>(() => new TextBuilder(), null, null, WARNING_ALLOCS);
				}

				return pool;
			}
		}

		/// <summary>
		/// Acquires a root builder; a supplied StringBuilder becomes the render target and is never
		/// released by the builder.
		/// </summary>
		public static TextBuilder GetTextBuilder(TextManager textManager, StringBuilder stringBuilder = null)
		{
			var value = Pool.Acquire();

			value.Init(textManager, null, stringBuilder);

			return value;
		}

		/// <summary>
		/// Acquires a child that shares rootBuilder, used for nested scopes.
		/// </summary>
		private static TextBuilder GetTextBuilder(TextManager textManager, TextBuilder rootBuilder, StringBuilder stringBuilder = null)
		{
			var value = Pool.Acquire();

			value.Init(textManager, rootBuilder, stringBuilder);

			return value;
		}

		/// <summary>
		/// Goes straight to the pool, without the commit and field cleanup that Dispose performs.
		/// </summary>
		public static void ReleaseTextBuilder(ref TextBuilder value) => Pool.Release(ref value);

		/// <summary>
		/// Hands out a pooled instance through the pool's own scope without calling Init.
		/// </summary>
		public static ReleasePool<TextBuilder>.AcquireScope GetScoped()
			=> Pool.AcquireScoped();

		public static ReleasePool<TextBuilder>.CountScope CheckCountScoped()
			=> Pool.CheckCountScoped();
	}
}
