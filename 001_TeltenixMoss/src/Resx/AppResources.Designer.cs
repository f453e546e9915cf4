namespace Teltenix.Moss.Resx {
    using System.Reflection;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Teltenix.Moss.Resx.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de naissance.
        /// </summary>
        internal static string birthday {
            get {
                return ResourceManager.GetString("birthday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Changer de connection wifi.
        /// </summary>
        internal static string changewifi {
            get {
                return ResourceManager.GetString("changewifi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Changer.
        /// </summary>
        internal static string changewifibut {
            get {
                return ResourceManager.GetString("changewifibut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choix de la plateforme.
        /// </summary>
        internal static string choixplate {
            get {
                return ResourceManager.GetString("choixplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Veuillez Choisir un réseau Wifi pour la plateforme.
        /// </summary>
        internal static string choixresplate {
            get {
                return ResourceManager.GetString("choixresplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour configurer le logiciel vous allez avoir besoin de deux badges.
        ///
        ///Scanner le premier :.
        /// </summary>
        internal static string config1 {
            get {
                return ResourceManager.GetString("config1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Scanner le second :.
        /// </summary>
        internal static string config2 {
            get {
                return ResourceManager.GetString("config2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connexion.
        /// </summary>
        internal static string connectTo {
            get {
                return ResourceManager.GetString("connectTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de compte ?.
        /// </summary>
        internal static string createacc {
            get {
                return ResourceManager.GetString("createacc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Créer le compte.
        /// </summary>
        internal static string createbtn {
            get {
                return ResourceManager.GetString("createbtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        internal static string del {
            get {
                return ResourceManager.GetString("del", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous réellement supprimer cette mesure.
        /// </summary>
        internal static string deldefinmeas {
            get {
                return ResourceManager.GetString("deldefinmeas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous vraiment supprimer cette mesure et la mesure qui lui est associée ?
        ///
        ///Mesure :.
        /// </summary>
        internal static string deldefinmessynchro {
            get {
                return ResourceManager.GetString("deldefinmessynchro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous réellement supprimer ce patient ?
        ///Toutes ses mesures seront effacées.
        ///Patient :.
        /// </summary>
        internal static string deldefinpat {
            get {
                return ResourceManager.GetString("deldefinpat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suppression en cours....
        /// </summary>
        internal static string delProcessing {
            get {
                return ResourceManager.GetString("delProcessing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        internal static string delsuppr {
            get {
                return ResourceManager.GetString("delsuppr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Appareil ( cliquer sur la valeur à modifier ).
        /// </summary>
        internal static string device {
            get {
                return ResourceManager.GetString("device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Déconnexion.
        /// </summary>
        internal static string disconnection {
            get {
                return ResourceManager.GetString("disconnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesure dyn.
        /// </summary>
        internal static string dynamicbutton {
            get {
                return ResourceManager.GetString("dynamicbutton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Veuillez enlever le bandeau de fixation puis déplacer la plateforme.
        /// </summary>
        internal static string enlevebat {
            get {
                return ResourceManager.GetString("enlevebat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        internal static string erreur {
            get {
                return ResourceManager.GetString("erreur", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce patient existe déjà !.
        /// </summary>
        internal static string existpatient {
            get {
                return ResourceManager.GetString("existpatient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Taille.
        /// </summary>
        internal static string height {
            get {
                return ResourceManager.GetString("height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identifiant.
        /// </summary>
        internal static string id {
            get {
                return ResourceManager.GetString("id", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identifiants incorrects ou connexion non disponible.
        /// </summary>
        internal static string idpswdwrong {
            get {
                return ResourceManager.GetString("idpswdwrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identification.
        /// </summary>
        internal static string idtitle {
            get {
                return ResourceManager.GetString("idtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous pouvez vérifier que la connection Wifi avec votre imprimante est correcte.
        /// </summary>
        internal static string impresswifi {
            get {
                return ResourceManager.GetString("impresswifi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Informations.
        /// </summary>
        internal static string infos {
            get {
                return ResourceManager.GetString("infos", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour continuer, vous devez initialiser la plateforme.
        ///Côté patient, retirez les élastiques de serrage un à un et allumez la plateforme .
        ///Cliquer ensuite sur &apos;Synchroniser&apos;.
        /// </summary>
        internal static string initplate {
            get {
                return ResourceManager.GetString("initplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour continuer, veuillez initialiser l&apos;imprimante.
        ///Clique ensuite sur &apos;Synchroniser&apos;.
        /// </summary>
        internal static string initprint {
            get {
                return ResourceManager.GetString("initprint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour continuer,vous devez initialiser la plateforme et l&apos;imprimante.
        ///Clique ensuite sur &apos;Synchroniser&apos;.
        /// </summary>
        internal static string initsynchro {
            get {
                return ResourceManager.GetString("initsynchro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le device est bien lancé.
        /// </summary>
        internal static string ledevice {
            get {
                return ResourceManager.GetString("ledevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Déconnexion.
        /// </summary>
        internal static string logout {
            get {
                return ResourceManager.GetString("logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prénom.
        /// </summary>
        internal static string name {
            get {
                return ResourceManager.GetString("name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prendre une nouvelle mesure.
        /// </summary>
        internal static string newmeasure {
            get {
                return ResourceManager.GetString("newmeasure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouveau patient.
        /// </summary>
        internal static string newpatient {
            get {
                return ResourceManager.GetString("newpatient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non.
        /// </summary>
        internal static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucune connexion wifi n&apos;est renseignée.
        /// </summary>
        internal static string noconnectionwifi {
            get {
                return ResourceManager.GetString("noconnectionwifi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de mesure.
        /// </summary>
        internal static string nomeasure {
            get {
                return ResourceManager.GetString("nomeasure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de patient.
        /// </summary>
        internal static string nopatient {
            get {
                return ResourceManager.GetString("nopatient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Note complémentaire.
        /// </summary>
        internal static string note {
            get {
                return ResourceManager.GetString("note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ecrivez ici pour imprimer une note sur l&apos;impression.
        /// </summary>
        internal static string NotesPlaceholder {
            get {
                return ResourceManager.GetString("NotesPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le wifi n&apos;est pas connecté.
        /// </summary>
        internal static string notWifiConnect {
            get {
                return ResourceManager.GetString("notWifiConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à OK.
        /// </summary>
        internal static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Patient existe déjà.
        /// </summary>
        internal static string patientexist {
            get {
                return ResourceManager.GetString("patientexist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de Patient.
        /// </summary>
        internal static string patients {
            get {
                return ResourceManager.GetString("patients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Droit.
        /// </summary>
        internal static string piedd {
            get {
                return ResourceManager.GetString("piedd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Gauche.
        /// </summary>
        internal static string piedg {
            get {
                return ResourceManager.GetString("piedg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le device n&apos;est pas bien branché.
        /// </summary>
        internal static string platenoconnect {
            get {
                return ResourceManager.GetString("platenoconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le device ne communique pas.
        /// </summary>
        internal static string platerepondpas {
            get {
                return ResourceManager.GetString("platerepondpas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesure post..
        /// </summary>
        internal static string posturbutton {
            get {
                return ResourceManager.GetString("posturbutton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Imprimer.
        /// </summary>
        internal static string printbtn {
            get {
                return ResourceManager.GetString("printbtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe.
        /// </summary>
        internal static string pswrd {
            get {
                return ResourceManager.GetString("pswrd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à De quelle connection Wifi avez-vous besoin?.
        /// </summary>
        internal static string quitappli {
            get {
                return ResourceManager.GetString("quitappli", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Veuillez patienter environ 10 secondes...
        /// </summary>
        internal static string quitetsleep {
            get {
                return ResourceManager.GetString("quitetsleep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesure .
        /// </summary>
        internal static string realmesure {
            get {
                return ResourceManager.GetString("realmesure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement.
        /// </summary>
        internal static string register {
            get {
                return ResourceManager.GetString("register", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Se souvenir de moi.
        /// </summary>
        internal static string rmbrbox {
            get {
                return ResourceManager.GetString("rmbrbox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement...
        /// </summary>
        internal static string saving {
            get {
                return ResourceManager.GetString("saving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour scanner un élément, vous pouvez appuyez sur le bouton script dedans puis sur le bouton activer.
        ///
        ///Vous devez scanner 2 élements 
        ///la plateforme sur WIFI
        ///l&apos;imprimante sur WIFI.
        /// </summary>
        internal static string scansoft {
            get {
                return ResourceManager.GetString("scansoft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pointure.
        /// </summary>
        internal static string shsize {
            get {
                return ResourceManager.GetString("shsize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Taille.
        /// </summary>
        internal static string size {
            get {
                return ResourceManager.GetString("size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce panel permet de récup l&apos;etat de la platforme.
        /// </summary>
        internal static string sleepplate {
            get {
                return ResourceManager.GetString("sleepplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etat de la plateforme.
        /// </summary>
        internal static string standby {
            get {
                return ResourceManager.GetString("standby", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Statistiques.
        /// </summary>
        internal static string statbutton {
            get {
                return ResourceManager.GetString("statbutton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom.
        /// </summary>
        internal static string surname {
            get {
                return ResourceManager.GetString("surname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation réussie.
        /// </summary>
        internal static string synchroOk {
            get {
                return ResourceManager.GetString("synchroOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réglages de plateforme.
        /// </summary>
        internal static string theplate {
            get {
                return ResourceManager.GetString("theplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réglages logicielle.
        /// </summary>
        internal static string thesoft {
            get {
                return ResourceManager.GetString("thesoft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analyse dynamique du pied pour le patient.
        /// </summary>
        internal static string TitrePDF {
            get {
                return ResourceManager.GetString("TitrePDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Problème lors du partage des mesures.
        ///Vérifiez que les mesures auto-envoyer vers un logiciel est bien activé.
        ///Les fichiers CSV devrait être automatiquement envoyé.
        /// </summary>
        internal static string transferKo {
            get {
                return ResourceManager.GetString("transferKo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation USB.
        /// </summary>
        internal static string usbsynch {
            get {
                return ResourceManager.GetString("usbsynch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesures utilisateurs.
        /// </summary>
        internal static string user {
            get {
                return ResourceManager.GetString("user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identifiant !.
        /// </summary>
        internal static string usr {
            get {
                return ResourceManager.GetString("usr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Patientez en attendant générer par le wifi.
        /// </summary>
        internal static string waitSynchro {
            get {
                return ResourceManager.GetString("waitSynchro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Poids.
        /// </summary>
        internal static string weight {
            get {
                return ResourceManager.GetString("weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Listes des connexions wifi.
        /// </summary>
        internal static string wifilistbut {
            get {
                return ResourceManager.GetString("wifilistbut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Oui.
        /// </summary>
        internal static string yes {
            get {
                return ResourceManager.GetString("yes", resourceCulture);
            }
        }
    }
}
