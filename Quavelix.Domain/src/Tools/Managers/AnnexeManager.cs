/*
 * Looks up an indice's value, bounds and percentile rank in an XML annex resource, keyed by indice
 * type and a score sum, and writes them into an Indice object. A lazily created shared instance
 * exposes GetIndice, which builds a new Indice and hands it to InitializeIndice. Callers holding
 * an Indice can call InitializeIndice directly.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Quavelix.Domain.Models;
using Quavelix.Domain.Properties;

namespace Quavelix.Domain.Tools.Managers
{
    public class AnnexeManager
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static AnnexeManager _instance;

        private AnnexeManager()
        {
        }

        public static AnnexeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AnnexeManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the new Indice even when the lookup fails; in that case its IsAvailable is
        /// false.
        /// </summary>
        public Indice GetIndice(IndiceType type, int somme)
        {
            var indice = new Indice(type);
            InitializeIndice(indice, somme);
            return indice;
        }

        /// <summary>
        /// Fills indice in place. Bad arguments throw. A failed lookup or parse is logged and
        /// stored in UnavailableToolTip, and the indice is marked unavailable.
        /// </summary>
        public void InitializeIndice(Indice indice, int somme)
        {
            if(indice == null)
            {
                throw new NullReferenceException("indice");
            }
            if(indice.Type == IndiceType.None)
            {
                throw new NotSupportedException("Type d'indice non défini");
            }
            // The resource string is parsed again on every call, and nothing is cached between
            // lookups.
            XDocument document = XDocument.Parse(Resources.Annexes);
            if (document == null)
            {
                throw new ApplicationException("Unable to load the annexes resource file");
            }
            if (document.Root == null)
            {
                throw new ApplicationException("Malformed annexes resource file");
            }
            if (somme < 1)
            {
                throw new ApplicationException("Rien à calculer ! Somme nulle");
            }
            // Picks Annexe elements whose id equals the type's enum name, then their children
            // whose somme attribute equals somme. The query is deferred, so a non-integer somme
            // attribute throws only at FirstOrDefault, inside the try.
            var annexes = (from node in document.Root.Elements("Annexe")
                           where ((string)node.Attribute("id")) == indice.Type.ToString()
                           select node).Elements()
                          .Where(element => ((int)element.Attribute("somme")) == somme);
            if (annexes == null)
            {
                throw new ApplicationException("Indice not found in annexes resource file");
            }
            try
            {
                // With no matching entry this is null, so the Attributes() call below throws and
                // control goes to the catch.
                var annexe = annexes.FirstOrDefault();

                // A missing attribute gives null, and the int cast then throws, which is also
                // caught.
                var value = (int)annexe.Attributes().FirstOrDefault(a => a.Name == "indice");
                var min = (int)annexe.Attributes().FirstOrDefault(a => a.Name == "min");//On prend les attributs
                var max = (int)annexe.Attributes().FirstOrDefault(a => a.Name == "max");
                // The element's text content becomes the rank string.
                var rang = annexe.Value;

                indice.Value = value;
                indice.Minimum = min;
                indice.Maximum = max;
                indice.RangPercentile = rang;
                indice.IsAvailable = true;
            }
            catch (Exception e)
            {
                var message = string.Format("Erreur lors de la récupération d'un indice. Type={0}, Somme={1}, Erreur={2}", indice.Type, somme, e);
                Log.Error(message);
                indice.UnavailableToolTip = message;
                indice.IsAvailable = false;
            }
        }

        /// <summary>
        /// Shared by all instances to record failed lookups.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AnnexeManager));
    }
}
