/*
 * Supplies the update feed addresses and the running build's version, and decides whether an
 * offered version is newer than the one running. Both version members read the version from the
 * executing assembly's name metadata.
 */
using System;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    public sealed class AppcastSource : UpdateSourceBase
    {
        public override string AppcastUrl
        {
            get {return "http://updates.example/fcpro/appcast.xml";}
        }

        public override string TestAppcastUrl
        {
            get {return "http://updates.example/fcpro/appcast.xml?status=test";}
        }

        public static Version CurrentVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public override Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public override bool IsNewerVersion(Version value)
        {
            return value != null && value > GetCurrentVersion();
        }
    }
}
