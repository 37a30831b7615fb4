using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.Interfaces;
using EvroRia.Security.Cryptography;

namespace EvroRia.Extensions {
	/// <summary>Provides access to extensions that is loaded from the system.</summary>
	public sealed class ExtensionLibrary {
		/// <summary>The source code for the representation of the assembly attributes.</summary>
		private static readonly IList<string> AssemblyInformationSource;

		/// <summary>The path to the file that describes the extension library.</summary>
		private readonly string extensionDefinitionPath;

		/// <summary>The path to the compiled extension assembly.</summary>
		private readonly string assemblyPath;

		/// <summary>Gets the paths to the loaded extension definition files.</summary>
		public static IEnumerable<string> ExtensionPaths {
			get;
			private set;
		}

		/// <summary>Initializes the helper class.</summary>
		static ExtensionLibrary() {
			// Runs once, before any extension is read or compiled.
			StrongNameValidator.CheckClientStrongName();
			List<string> source = new List<string>();

			// Load the assembly attributes
			Assembly myAssembly = Assembly.GetExecutingAssembly();

			foreach (string resource in myAssembly.GetManifestResourceNames()) {
				// Only C# resources are shared; empty ones are skipped.
				if (Path.GetExtension(resource) == ".cs") {
					using (var manifestStream = myAssembly.GetManifestResourceStream(resource))
					using (var manifestReader = new StreamReader(manifestStream)) {
						string content = manifestReader.ReadToEnd();
						if (!string.IsNullOrEmpty(content)) {
							source.Add(content);
						}
					}
				}
			}

			AssemblyInformationSource = source.AsReadOnly();
		}

		/// <summary>Updates the extension libraries by verifying that all have been compiled.</summary>
		/// <param name="progress">The UI element to show progress in... if any.</param>
		public static void UpdateExtensions(IProgressBar progress) {
			ComponentInformation information = new ComponentInformation(new List<ICommand>());
			ComponentInformationGroups.GlobalInstance.Add(
				"Extensions", EvroRia.Extensions.Properties.Resources.ComponentInfo_ExtensionsName, information);

			DirectoryInfo root = new DirectoryInfo(Directories.DrumrollExtensions);

			// Without the folder nothing is registered, and ExtensionPaths stays unset.
			if (root.Exists) {
				// The query is lazy, so each enumeration scans the folder again.
				ExtensionPaths = from fi in root.GetFiles("*.extension", SearchOption.AllDirectories) select fi.FullName;

				foreach (string extensionPath in ExtensionPaths) {
					ExtensionLibrary library = null;

					// Only checksum and XML errors (a damaged or unreadable definition) are logged
					// and skipped; any other exception stops the remaining extensions.
					try {
						ExtensionLoader loader = ExtensionLoader.Create(extensionPath);
						information.Add(loader.FullPath, loader.Name, loader.Version.ToString(CultureInfo.InvariantCulture), true);

						if (progress != null) {
							progress.OverallStatusText = string.Format(CultureInfo.CurrentCulture,
								EvroRia.Extensions.Properties.Resources.Format_LoadingExtensionProgress, loader.Name);
						}

						library = new ExtensionLibrary(loader.FullPath);

						if (library.IsUpdateRequired()) {
							library.CompileExtension(loader);
						}
					}
					catch (InvalidChecksumException checksumException) {
						ReportError(checksumException.Message, Common.Status.StatusMessageType.Fatal, library);
					}
					catch (XmlException xmlException) {
						ReportError(xmlException.Message, Common.Status.StatusMessageType.Fatal, library);
					}

					// Cleared after every extension, including one whose error was logged.
					if (progress != null) {
						progress.OverallStatusText = string.Empty;
					}
				}
			}
		}

		/// <summary>Creates a C# compiler with a supported compiler version.</summary>
		/// <returns>The default CodeDomProvider for C#.</returns>
		public static CodeDomProvider CreateCompiler() {
			return CodeProvider.Create(Language.CSharp, CompilerVersion.Version35);
		}

		/// <summary>Creates the extension library.</summary>
		/// <param name="extensionDefinitionPath">The path to the extension definition file.</param>
		private ExtensionLibrary(string extensionDefinitionPath) {
			if (!File.Exists(extensionDefinitionPath)) {
				throw new FileNotFoundException("Extensions library definition could not be found.", extensionDefinitionPath);
			}

			this.extensionDefinitionPath = extensionDefinitionPath;
			// The library sits beside its definition, with the same name and a .dll extension.
			assemblyPath = Path.ChangeExtension(extensionDefinitionPath, ".dll");
		}

		/// <summary>Determines whether or not the compiled extensions is up to date with its latest source.</summary>
		/// <returns>True if the extension should be recompiled; false otherwise.</returns>
		private bool IsUpdateRequired() {
			bool updateRequired = false;

			// The checks run in order: missing library, library older than its definition, then a
			// version mismatch.
			if (!File.Exists(assemblyPath)) {
				updateRequired = true;
			} else {
				DateTime lastCompilation = File.GetLastWriteTimeUtc(assemblyPath);

				if (lastCompilation < File.GetLastWriteTimeUtc(extensionDefinitionPath)) {
					updateRequired = true;
				} else {
					updateRequired = !AssemblyVersionCheck.VersionMatches(assemblyPath);
				};
			}

			return updateRequired;
		}

		/// <summary>Compiles the extension into an assembly.</summary>
		/// <param name="loader">The loader for the extension.</param>
		private void CompileExtension(ExtensionLoader loader) {
			FileManagement.EnsureWritePossible(assemblyPath);
			// The old library is removed first, so a failed build leaves no stale assembly behind.
			File.Delete(assemblyPath);
			string temporaryPath = Path.GetTempPath();

			int prefix = 0;

			// Only a path under ApplicationData has that root stripped; any other path keeps its
			// full directory in the temporary name.
			if (assemblyPath.StartsWith(Directories.ApplicationData, StringComparison.OrdinalIgnoreCase)) {
				prefix += Directories.ApplicationData.Length;
			}

			// Example: with ApplicationData "C:\Data" and assemblyPath "C:\Data\Ext\Kit\Drum.dll",
			// the directory part "\Ext\Kit" gives "EvroRia.Ext.Kit", then ".Drum" is appended.
			StringBuilder baseFileName
				= new StringBuilder("EvroRia" + (Path.GetDirectoryName(assemblyPath).Substring(prefix)));
			baseFileName.Replace(Path.DirectorySeparatorChar, '.');
			baseFileName.Replace(Path.AltDirectorySeparatorChar, '.');
			baseFileName.Append("." + Path.GetFileNameWithoutExtension(assemblyPath));
			string fullBaseName = Path.Combine(temporaryPath, baseFileName.ToString());

			string loaderScriptPath = fullBaseName + ".cs";
			FileManagement.EnsureWritePossible(loaderScriptPath);
			File.WriteAllText(loaderScriptPath, loader.Source);

			string versionAttributesPath = fullBaseName + "AssemblyInfo.cs";
			FileManagement.EnsureWritePossible(versionAttributesPath);

			using (TextWriter info = new StreamWriter(versionAttributesPath)) {
				foreach (string informationLine in AssemblyInformationSource) {
					info.WriteLine(informationLine);
				}

				// The title is written after the shared attributes and is the only per-extension
				// attribute.
				info.WriteLine(string.Format(CultureInfo.InvariantCulture,
					"[assembly: System.Reflection.AssemblyTitle(\"{0}\")]", Path.GetFileNameWithoutExtension(assemblyPath)));
			}
			using (CodeDomProvider cp = CreateCompiler()) {
				CompilerParameters p;
				CompilerResults r;

				p = new CompilerParameters();
				p.OutputAssembly = assemblyPath;
				p.ReferencedAssemblies.AddRange(loader.References.ToArray());
				p.IncludeDebugInformation = true;

				// make the references match the running program's directory.
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
				FileManagement.EnsureWritePossible(assemblyPath);

				try {
					r = cp.CompileAssemblyFromFile(p, versionAttributesPath, loaderScriptPath);

					if (r.Errors.HasErrors) {
						foreach (CompilerError error in r.Errors) {
							ReportError(error.ToString(), EvroRia.Common.Status.StatusMessageType.Error, this);
						}

						// Removing the output means the next start finds no library and tries
						// again.
						File.Delete(assemblyPath);
					}
				}
				catch (InvalidOperationException invalidOperation) {
					// Only a failure that names the compiler executable becomes
					// CompilerVersionNotFoundException.
					if (invalidOperation.Message.ToUpperInvariant().Contains("CSC.EXE")) {
						throw new CompilerVersionNotFoundException(invalidOperation.Message, invalidOperation);
					}
				}
			}
		}

		/// <summary>Reports an error that occurred in loading the extensions to the status bar.</summary>
		/// <param name="error">The error message.</param>
		private static void ReportError(string error, Common.Status.StatusMessageType type, ExtensionLibrary library) {
			Common.Status.StatusLog.Add(new Common.Status.StatusMessage(error, type, library));
		}
	}
}
