/*
 * Supplies the library-level details that Grasshopper reads when it loads this plug-in: the name
 * ValneRen, a fixed Id, and an empty icon, description and author fields.
 */
using VelleNor.CAM.Elements;
using VelleNor.CAM.Models;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Security.Policy;

namespace ValneRen
{
    public class ValneRenInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "ValneRen";
            }
        }

        //Return a 24x24 pixel bitmap to represent this GHA library.
        public override Bitmap Icon
        {
            get
            {
                // With a null icon, Grasshopper has no library image to show.
                return null;
            }
        }

        //Return a short string describing the purpose of this GHA library.
        public override string Description
        {
            get
            {
                return "";
            }
        }
        public override Guid Id
        {
            get
            {
                // Grasshopper identifies the library by this Id, so it must stay the same from one
                // build to the next.
                return new Guid("794ac958-5959-4fd8-9d13-fc4787ddf42c");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "";
            }
        }

        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }
    }
}
