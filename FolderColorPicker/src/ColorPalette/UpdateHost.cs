/*
 * Tells the updater where to save a downloaded installer and how to start it. The folder sits
 * under the current user's local application data and the file name is fixed, so every download
 * targets the same path.
 */
using System;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    public sealed class UpdateHost : UpdateHostBase
    {

        #region UpdateHostBase implementation


        public override string InstallerDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SoftorinoUpdates";
            }
        }

        public override string InstallerFileName
        {
            get
            {
                return "FolderColorizerUpdateTemp.exe";
            }
        }

        public override void RunInstaller(string path)
        {
            // Launches with silent, no-restart switches and returns without waiting for the
            // installer to exit.
            Process.Start(path, "/silent /norestart");
        }

        public override UpdateInstaller Installer
        {
            get { return new ProductPublicKeyProvider(); }
        }


        #endregion
    }
}
