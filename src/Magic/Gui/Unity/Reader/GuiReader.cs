/*
 * Builds a control tree from a Flex MXML layout. LoadGui searches each GUI folder for the
 * document: loose files in the editor, bundled text assets otherwise, with dependency subfolders
 * as a fallback. It then resolves styles, creates a root canvas and adds the children recursively,
 * trying each registered factory in order. The resolved styles sit in the static currentStyles for
 * the length of one load, so the attribute readers can fall back to style values. Stylesheets are
 * cached by name across loads.
 */
namespace Magic.Gui.Unity.Reader
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using App.Globals;
	using AssetStreaming;
	using Client.Network;
	using Configuration;
	using LightmapTransfer;
	using UnityEngine;
	
	using Magic.Gui.Unity.Controls;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;
	using Grid = Magic.Gui.Unity.Controls.Grid;

	public static class GuiReader
	{
		/// <summary>
		/// Marks layout errors that LoadGui catches and logs. Other exception types pass out of
		/// LoadGui.
		/// </summary>
		private class GuiReaderException : DecalException
		{
			public GuiReaderException(string message) : base(message)
			{
			}
		}

		/// <summary>
		/// Styles of the load in progress. LoadGui sets them and clears them after the children are
		/// built. TryGetAttribute and GetStyleProperty read them.
		/// </summary>
		private static Styles currentStyles;
		/// <summary>
		/// Stylesheets keyed by source name (the .xml name outside the editor), kept for the life
		/// of the program.
		/// </summary>
		private static Dictionary<string, Styles> styleCache = new Dictionary<string, Styles>();

		/// <summary>
		/// Holds the functionality to build a control with inc. its attributes and behavior.
		/// </summary>
		private static List<Func<ServiceLocator, XmlNode, Control>> controlFactories = new List<Func<ServiceLocator, XmlNode, Control>>
		                                                                   {
		                                                                           Label.CreateLabel,
		                                                                           Canvas.Create,
		                                                                           Grid.CreateGrid,
		                                                                           GridRow.CreateGridRow,
		                                                                           GridItem.CreateGridItem,
		                                                                           Image.CreateImage,
		                                                                           ImageSequence.CreateImage,
		                                                                           Button.Create,
		                                                                           CheckBox.Create,
		                                                                           Slider.CreateSlider,
		                                                                           TextInput.Create,
		                                                                           RadioButton.Create,
		                                                                           Text.CreateLabel
		                                                                   };

		/// <summary>
		/// result is empty outside a load or when the rule is missing. It is null when the rule
		/// exists but lacks the property, because TryGetValue then writes the default.
		/// </summary>
		public static void GetStyleProperty(string typename, string parameter, out string result)
		{
			result = string.Empty;
			if (currentStyles != null)
			{
				Dictionary<string, string> par;
				if (currentStyles.RuleStyles.TryGetValue(typename, out par))
				{
					par.TryGetValue(parameter, out result);
				}
			}
		}
		
		/// <summary>
		/// Load gui from the application data path.
		/// 
		/// filename = "xml file that contains the mxml document" w/o extension
		/// </summary>
		public static Control LoadGui(ServiceLocator state, string filename, List<string> conditions = null)
		{
			// Folders are tried in order. A GuiReaderException in one folder ends the whole load
			// with null instead of moving on to the next folder.
			foreach (string sectionName in ServiceLocator.Get<GuiState>().GetFolderNames())
			{
				try
				{
					// The name is looked up in Localization, with the name itself as the fallback,
					// so it can be mapped to another layout file.
					XmlDocument guiXmlDocument = LoadGuiDocument(sectionName, Localization.GetOrDefault(filename, filename));
					if (guiXmlDocument == null)
					{
						continue;
					}

					XmlNamespaceManager nsmgr = new XmlNamespaceManager(guiXmlDocument.NameTable);
					nsmgr.AddNamespace("mx", "library://ns.adobe.com/flex/mx");

					XmlElement root = guiXmlDocument.SelectSingleNode("mx:Application", nsmgr) as XmlElement;
					if (root == null)
					{
						throw new GuiReaderException("mx:Application missing");
					}
					// The root element, and later the returned control, take the file name as
					// their id, whatever the document says.
					root.SetAttribute("id", filename);

					// A stylesheet named by an fx:Style source takes precedence. Only when there
					// is none are inline styles gathered from the document.
					currentStyles = Load(state, root) ?? Load(root);

					Control container = Canvas.Create(state, root);
					if (container == null)
					{
						throw new GuiReaderException("failed to create root control");
					}

					Global.LogCategoryMessage(LogCat.GUI, "Create " + container, null);

					AddChildren(container, root, conditions);

					currentStyles = null;

					container.SetId(filename);
					return container;
				}
				catch (GuiReaderException e)
				{
					Global.LogErrorWithException(LogCat.GUI, "GuiReader.LoadGuiSource: loading of '" + filename + "' failed: ", e, null);
					return null;
				}
			}

			// Reached only when no folder holds the document.
			Global.LogErrorCategory(LogCat.GUI, "GuiReader.LoadGuiSource: failed to load document '" + filename + "'", null);
			return null;
		}

		/// <summary>
		/// Read an float attribute value from an xml node.
		/// Return default if no attribute value exists.
		/// </summary>
		public static bool TryGetFloat(XmlNode node, string name, out float result, float defaultResult)
		{
			string temp;
			// The value can come from the element or from the current styles. An unparsable or
			// out-of-range value yields the default and false.
			if (TryGetAttribute(node, name, out temp, string.Empty))
			{
				try
				{
					result = Convert.ToSingle(temp, CultureInfo.InvariantCulture);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultResult;
			return false;
		}

		/// <summary>
		/// Read an integer attribute value from an xml node.
		/// Return default if no attribute value exists.
		/// </summary>
		public static bool TryGetInt(XmlNode node, string name, out int result, int defaultResult)
		{
			string temp;
			if (TryGetAttribute(node, name, out temp, string.Empty))
			{
				try
				{
					// Unlike the float readers, this parses with the current culture.
					result = Convert.ToInt32(temp);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultResult;
			return false;
		}

		public static bool TryGetNullableFloat(XmlNode node, string name, out float? result, float? defaultResult)
		{
			string temp;
			if (TryGetAttribute(node, name, out temp, string.Empty))
			{
				try
				{
					result = Convert.ToSingle(temp, CultureInfo.InvariantCulture);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultResult;
			return false;
		}

		public static bool TryGetPercent(XmlNode node, string name, out float? result, out bool isPercent, float? defaultResult)
		{
			string temp;
			if (TryGetAttribute(node, name, out temp, string.Empty))
			{
				try
				{
					// A trailing % marks a percentage. "50%" gives 50 with isPercent true, and
					// "120" gives 120 with isPercent false.
					isPercent = temp.EndsWith("%");
					result = Convert.ToSingle(temp.TrimEnd('%'), CultureInfo.InvariantCulture);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			isPercent = false;
			result = defaultResult;
			return false;
		}
		
		public static bool TryGetBool(XmlNode node, string name, out bool result, bool defaultResult)
		{
			string temp;
			if (TryGetAttribute(node, name, out temp, string.Empty))
			{
				try
				{
					// Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other
					// text keeps the default.
					result = Convert.ToBoolean(temp);
					return true;
				}
				catch (FormatException)
				{
				}
			}
			result = defaultResult;
			return false;
		}

		/// <summary>
		/// Resolves a value in this order of precedence: the element's own non-empty attribute,
		/// then the rule named by its styleName attribute, then the styles for its element name,
		/// then the global styles. Empty values are skipped at every level. Example: a Button with
		/// styleName="big" and no fontSize takes fontSize from the big rule if that rule has one.
		/// </summary>
		public static bool TryGetAttribute(XmlNode node, string name, out string result, string defaultResult)
		{
			if (node.Attributes != null)
			{
				var styleNameAttribute = node.Attributes.Cast<XmlAttribute>()
				                             .FirstOrDefault(attribute => attribute.Name == name);

				if (styleNameAttribute != null && !string.IsNullOrEmpty(styleNameAttribute.InnerText))
				{
					result = styleNameAttribute.InnerText;
					return true;
				}
			}

			if (currentStyles != null)
			{
				if (node.Attributes != null)
				{
					var styleName = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(particularStyle => particularStyle.Name == "styleName");
					if (styleName != null && !string.IsNullOrEmpty(styleName.InnerText))
					{
						Dictionary<string, string> styleProperties;
						string styleValue;
						if (	currentStyles.RuleStyles.TryGetValue(styleName.InnerText, out styleProperties)
						    	&& styleProperties.TryGetValue(name, out styleValue) 
						    	&& !string.IsNullOrEmpty(styleValue))
						{
							result = styleValue;
							return true;
						}
					}
				}
				
				Dictionary<string, string> typeStyleProperties;
				string typeStyleValue;
				if (currentStyles.MixinStyles.TryGetValue(node.Name, out typeStyleProperties) && typeStyleProperties.TryGetValue(name, out typeStyleValue) && !string.IsNullOrEmpty(typeStyleValue))
				{
					result = typeStyleValue;
					return true;
				}

				if (currentStyles.GlobalStyles.TryGetValue(name, out typeStyleValue)
				    && !string.IsNullOrEmpty(typeStyleValue))
				{
					result = typeStyleValue;
					return true;
				}
			}
			result = defaultResult;
			return false;
		}

		public static void RegisterControlFactory(Func<ServiceLocator, XmlNode, Control> factory)
		{
			// A factory already in the list is not added again. New factories go to the front, so
			// they are tried before the built-in ones and before earlier registrations.
			if (!controlFactories.Any(func => func == factory))
			{
				controlFactories.Insert(0, factory);
			}
		}

        public static void UnregisterControlFactory(Func<ServiceLocator, XmlNode, Control> factory)
        {
            controlFactories.Remove(factory);
        }

		private static void AddChildren(Control parent, XmlNode parentnode, List<string> conditions)
		{
			foreach (XmlNode childNode in parentnode)
			{
				Control control = null;

				// The loop relies on each factory returning null for elements it does not handle.
				// The first non-null control is used.
				for (int i = 0; control == null && i < controlFactories.Count; i ++)
				{
					control = controlFactories[i](parent.GetState(), childNode);
				}

				if (control != null)
				{
                    // When a non-empty condition list lacks the control's exact loadCondition, the
                    // control is skipped together with its whole subtree. Without conditions,
                    // every control loads.
                    if (!string.IsNullOrEmpty(control.loadCondition) && conditions != null && conditions.Count > 0 && !conditions.Any(s => s.Equals(control.loadCondition)))
                    {
                        Global.LogCategory(LogCat.GUI, "condition doesnt match for: " + control.GetId());
                        continue;
                    }

					Global.LogCategoryMessage(LogCat.GUI, "Create " + control, null);
					// Depth-first: the control is attached first, then its own element is read for
					// further children.
					parent.AddChild(control);
					AddChildren(control, childNode, conditions);
				}
				else
				{
					// Comment nodes are skipped silently. Any other unmatched node, text included,
					// is logged and dropped with its subtree.
					if (childNode.Name != "#comment")
					{
						Global.LogCategoryMessage(LogCat.GUI, "GuiReader.AddChildren: unsupported element ('" + childNode.Name + "') detected ", null);
					}
				}
			}
		}

		/// <summary>
		/// Searches each GUI folder for the stylesheet text, first directly and then in each
		/// dependency subfolder, and returns the first non-empty find. In the editor it reads files
		/// under Assets; elsewhere it loads bundled text assets.
		/// </summary>
		private static string ReadStyleSource(ServiceLocator state, string filename)
		{
			string source = null;
			var folderNames = ServiceLocator.Get<GuiState>().GetFolderNames();
			var dependencies = Configuration.AppConfig.GetSection<XmlAppSectionDependencies>();
			for (int i = 0; string.IsNullOrEmpty(source) && i < folderNames.Length; i ++)
			{
				if (Application.isEditor)
				{
					source = Global.ReadTextFile2("Assets/" + folderNames[i] + "/" + filename);
					if (string.IsNullOrEmpty(source))
					{
						foreach (var appName in dependencies.Dependencies)
						{
							source = Global.ReadTextFile2("Assets/" + folderNames[i] + "/" + appName + "/" + filename);
							if (!string.IsNullOrEmpty(source))
							{
								return source;
							}
						}
					}
					continue;
				}

				var asset = AssetBundleManager.LoadTrackedAsset(state, folderNames[i] + "/" + filename) as TextAsset;                    
				if (asset != null)
				{
					source = asset.text;
					return source;
				}

				foreach (var appName in dependencies.Dependencies)
				{
					asset = AssetBundleManager.LoadTrackedAsset(state, folderNames[i] + "/" + appName + "/" + filename) as TextAsset;
					if (asset != null)
					{
						source = asset.text;
						return source;
					}
				}
			}

			return source;
		}

		/// <summary>
		/// Uses the same search order as ReadStyleSource, but for one folder: the .mxml file in the
		/// editor, or the bundled .xml text asset, then each dependency subfolder. Returns null
		/// when none loads.
		/// </summary>
		private static XmlDocument LoadGuiDocument(string folder, string filename)
		{
			var xmlAppSectionDependencies = Configuration.AppConfig.GetSection<XmlAppSectionDependencies>();
			if (Application.isEditor)
			{
				XmlDocument document = LoadXmlFile("Assets/" + folder + "/" + filename + ".mxml");
				if (document == null)
				{
					// If we cannot find the file in the main app (e.g. Gui) then we try the dependency bundles.
					foreach (string appName in xmlAppSectionDependencies.Dependencies)
					{
						document = LoadXmlFile("Assets/" + folder + "/" + appName + "/" + filename + ".mxml");
						if (document != null)
						{
							break;
						}
					}
				}
				return document;
			}

			var asset = AssetBundleManager.LoadTrackedAsset(null, folder + "/" + filename + ".xml") as TextAsset;
			if (asset != null)
			{
				XmlDocument guiXml = new XmlDocument();
				// Without a resolver, external references in the document, such as a DTD, are not
				// fetched.
				guiXml.XmlResolver = null;
				guiXml.Load(new StringReader(asset.text));
				// The parsed document no longer needs the text asset, so the asset is unloaded
				// straight away.
				Resources.UnloadAsset(asset);
				return guiXml;
			}
			
			foreach (string appName in xmlAppSectionDependencies.Dependencies)
			{
				asset = AssetBundleManager.LoadTrackedAsset(null, folder + "/" + appName + "/" + filename + ".xml") as TextAsset;
				if (asset != null)
				{
					XmlDocument guiXml = new XmlDocument();
					guiXml.XmlResolver = null;
					guiXml.Load(new StringReader(asset.text));
					Resources.UnloadAsset(asset);
					return guiXml;
				}
			}
			
			return null;
		}

		private static XmlDocument LoadXmlFile(string filename)
		{
			try
			{
				var document = new XmlDocument();
				document.XmlResolver = null;
				// Any failure, whether a missing file or malformed XML, returns null so the caller
				// moves on to the next location.
				document.Load(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				return document;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Finds the first fx:Style element with a source, checking the node first and then its
		/// descendants depth-first. Returns the stylesheet from the cache, or reads it and caches
		/// it.
		/// </summary>
		private static Styles Load(ServiceLocator state, XmlNode node)
		{
			if (node != null)
			{
				string cssName;
				if (node != null && node.Name == "fx:Style" && TryGetAttribute(node, "source", out cssName, null) && !string.IsNullOrEmpty(cssName))
				{
					if (!Application.isEditor)
					{
						// Outside the editor, stylesheets are bundled as .xml assets, so
						// "Main.css" becomes "Main.xml".
						int index = cssName.LastIndexOf(".css");
						if (index >= 0)
						{
							cssName = cssName.Substring(0, index);
							cssName += ".xml";
						}
					}

					Styles css;
					if (styleCache.TryGetValue(cssName, out css) == false)
					{
						string source = ReadStyleSource(state, cssName);
						// The result is cached even when no source text was found, so later loads
						// reuse it without searching again.
						styleCache.Add(cssName, css = new Styles(source));
					}

					return css;
				}
				else
				{
					// Not a stylesheet node: the search recurses into the children, and
					// FirstOrDefault stops at the first child that yields styles.
					return node.Cast<XmlNode>().Select(n => Load(state, n)).FirstOrDefault(css => css != null);
				}
			}
			return null;
		}

		/// <summary>
		/// Gathers inline styles: those on the node itself, merged with those found recursively in
		/// its children. The first child result fills an empty root. After that, rules and
		/// element-type styles already present win over later ones, and global styles come from a
		/// child only while the root has none.
		/// </summary>
		private static Styles Load(XmlNode node)
		{
			// Read in global style from the root node e.g. Application
			var rootStyles = Styles.FromNode(node);

			// Read additional local styles from child nodes e.g. 'fx:Style', 'fx:Styles'
			foreach (var childStyles in node.Cast<XmlNode>().Select(n => Load(n)).Where(css => css != null))
			{
				if (rootStyles == null)
				{
					rootStyles = childStyles;
				}
				else
				{
					foreach (var particularStyle in childStyles.RuleStyles)
					{
						if (!rootStyles.RuleStyles.ContainsKey(particularStyle.Key))
						{
							rootStyles.RuleStyles[particularStyle.Key] = particularStyle.Value;
						}
					}
					foreach (var specificStyleProperty in childStyles.MixinStyles)
					{
						if (!rootStyles.MixinStyles.ContainsKey(specificStyleProperty.Key))
						{
							rootStyles.MixinStyles[specificStyleProperty.Key] = specificStyleProperty.Value;
						}
					}
					if (rootStyles.GlobalStyles.Count == 0)
					{
						rootStyles.GlobalStyles = childStyles.GlobalStyles;
					}
				}
			}

			return rootStyles;
		}
	}
}
