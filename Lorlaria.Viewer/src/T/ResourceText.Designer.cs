namespace Lorlaria.Viewer.T {
    /// <summary>
    ///   Uma classe de recurso fortemente tipados para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para acrescentar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourceText {
        
        internal static global::System.Resources.ResourceManager resourceManager;
        
        internal static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ResourceText() {
        }
        
        /// <summary>
        ///   Retorna a instância ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lorlaria.ViewerLorlaria.Viewer.Resources", typeof(ResourceText).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        
        /// <summary>
        ///   Sobrescreve a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam esta classe de recurso fortemente tipada.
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
        
        internal static string DefaultDropRegionText {
            get {
                return ResourceManager.GetString("DefaultDropRegionText", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintDateFormat {
            get {
                return ResourceManager.GetString("ExamResultsPrintDateFormat", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintExamTimeLimit {
            get {
                return ResourceManager.GetString("ExamResultsPrintExamTimeLimit", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintObjectiveScoreGeneral {
            get {
                return ResourceManager.GetString("ExamResultsPrintObjectiveScoreGeneral", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintObjectiveScoreSummaryTitle {
            get {
                return ResourceManager.GetString("ExamResultsPrintObjectiveScoreSummaryTitle", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintStudentDate {
            get {
                return ResourceManager.GetString("ExamResultsPrintStudentDate", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintStudentName {
            get {
                return ResourceManager.GetString("ExamResultsPrintStudentName", resourceCulture);
            }
        }
        
        internal static string ExamResultsPrintStudentTime {
            get {
                return ResourceManager.GetString("ExamResultsPrintStudentTime", resourceCulture);
            }
        }
    }
}
