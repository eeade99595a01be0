using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace FileTransfer.DataAccess
{
    /// <summary>
    /// Every method follows the same pattern: build a positional argument array, run one stored
    /// procedure through dbSQL, and route any exception through the "Interface DataAccess Layer"
    /// policy. The class keeps no state besides the Database instance.
    /// </summary>
    public class FileTransferDataAccess
    {
        /// <summary>
        /// This is set only in the constructor. It is left null when CreateDatabase fails and the
        /// policy swallows the exception.
        /// </summary>
        private Database dbSQL;

        /// <summary>
        /// Construtor da classe de acesso a dados. Este contrutor recebe a chave de conexao
        /// </summary>
        /// <param name="connectionKey">Chave de conexão</param>
        public FileTransferDataAccess(string connectionKey)
        {
            try
            {
                // Both null and an empty key fall back to the fixed connection entry below. A
                // caller can therefore never choose the configuration's default database by
                // passing an empty key.
                if (string.IsNullOrEmpty(connectionKey))
                {
                    connectionKey = "solvelin2";
                }
                // Instancia objeto de conexão com a base de dados
                dbSQL = DatabaseFactory.CreateDatabase(connectionKey);
            }
            catch (Exception ex)
            {
                // HandleException returns true only when the configured policy asks for a rethrow.
                // When it returns false the exception is swallowed and dbSQL stays null, so every
                // later call on this instance fails with a NullReferenceException instead of the
                // original connection error.
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }
        }

        /// <summary>
        /// Obtem dados do concurso
        /// </summary>
        /// <param name="strObjectReference">Código do concurso</param>
        /// <param name="guidEntityId">Guid do fornecedor</param>
        /// <returns>DataSet com dados do concurso</returns>
        public DataSet GetRequestByReference(string strObjectReference, Guid guidEntityId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[2];
                // Enterprise Library fills the procedure's parameters in the order it declares
                // them, matching by position and not by name. So guidEntityId must come first and
                // the reference second, which is the reverse of this method's own parameter order.
                // Swapping them binds the Guid to the reference parameter.
                objArgsList[0] = guidEntityId;
                objArgsList[1] = strObjectReference;

                // Recupera dados do concurso
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXConcurso_GetDataByReference", objArgsList);
            }
            catch (Exception ex)
            {
                // When the "Interface DataAccess Layer" policy does not request a rethrow, the
                // error is swallowed and the method returns null. Callers must be ready for a null
                // DataSet as well as an empty one. The same rule applies to every catch block in
                // this class.
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados da lista de arquivos de uma determinada encomenda
        /// </summary>
        /// <param name="guidEntityId">Guid do fornecedor</param>
        /// <param name="strObjectReference">Referencia textual da encomenda</param>
        /// <returns>DataSet com dados da lista de arquivos da encomenda</returns>
        public DataSet GetPurchaseOrderFileListData(Guid guidEntityId, string strObjectReference)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[2];
                // The order is Guid first, then the textual reference, matching the procedure's
                // parameter order. Here it is also the same as the method's own signature.
                objArgsList[0] = guidEntityId;
                objArgsList[1] = strObjectReference;

                // Recupera lista de arquivos
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXDoc_GetPurchaseOrderFileListData", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados da lista de arquivos de uma determinada proposta
        /// </summary>
        /// <param name="intQuoteId">Id da proposta</param>
        /// <returns>DataSet com dados da lista de arquivos da proposta</returns>
        public DataSet GetQuoteFileListData(long intQuoteId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                // The quote id is passed as a long and bound positionally as the procedure's only
                // parameter.
                objArgsList[0] = intQuoteId;

                // Recupera lista de arquivos
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXDoc_GetQuoteFileListData", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados da encomenda
        /// </summary>
        /// <param name="guidEntityId">Guid do fornecedor</param>
        /// <param name="lngClientEncId">Identificador da encomenda do cliente</param>
        /// <returns>DataSet com dados da encomenda</returns>
        public DataSet GetPurchaseOrderData(Guid guidEntityId, long lngClientEncId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[2];
                // The order is Guid first, then the client order id. The procedure name says
                // "ByReference", yet it receives a numeric id here, not text.
                objArgsList[0] = guidEntityId;
                objArgsList[1] = lngClientEncId;

                // Recupera dados da encomenda
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXEncomenda_GetDataByReference", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados da proposta
        /// </summary>
        /// <param name="lngPropostaId">Identificador da proposta</param>
        /// <returns>DataSet com dados da proposta</returns>
        public DataSet GetQuoteData(long lngPropostaId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                objArgsList[0] = lngPropostaId;

                // Executa o procedimento para obter dados da proposta
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXProposta_Ver", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados da parametrizacao do fornecedor
        /// </summary>
        /// <param name="guidAuthorizationId">Guid da autorizacao</param>
        /// <returns>DataSet contendo dados da parametrizacao do fornecedor</returns>
        public DataSet GetInterfaceParamsByAuthorizationId(Guid guidAuthorizationId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                // The authorization Guid is the only argument. The supplier settings come back as
                // rows keyed by this authorization.
                objArgsList[0] = guidAuthorizationId;

                // Executa o procedimento para obter parametrizacao do fornecedor
                objDataSet = dbSQL.ExecuteDataSet("usp_tblAPIEntitiesInterface_GetEntityDataByAuthorizationId", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados de um determinado documento
        /// </summary>
        /// <param name="lngDocId">Identificador do documento</param>
        /// <returns>DataSet com dados do documento</returns>
        public DataSet GetFileData(long lngDocId)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                // The single document id selects the row from usp_tblRFXDoc_Sel. A nonexistent id
                // gives empty tables, not an error.
                objArgsList[0] = lngDocId;

                // Executa o procedimento para obter os dados do documento
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXDoc_Sel", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Verifica se usuário tem acesso a determinado tipo e objeto
        /// </summary>
        /// <param name="guidEntity">Guid do fornecedor/comprador</param>
        /// <param name="intObjectType">Tipo do objeto</param>
        /// <param name="strObjectReference">Código de referência do objeto enviado por parâmetro</param>
        /// <returns>DataSet com o resultado da verificação de acesso</returns>
        public DataSet VerifyObjectAccessPermission(Guid guidEntity, int intObjectType, string strObjectReference)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[3];
                // The three values bind by position to usp_VerifyObjectAccessPermission: entity,
                // object type, reference. The access decision is read from the returned DataSet,
                // not from an exception, so callers must inspect its rows.
                objArgsList[0] = guidEntity;
                objArgsList[1] = intObjectType;
                objArgsList[2] = strObjectReference;

                // Executa o procedimento
                objDataSet = dbSQL.ExecuteDataSet("usp_VerifyObjectAccessPermission", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Obtem dados de usuário de determinada entidade
        /// </summary>
        /// <param name="guidUser">Guid do usuário</param>
        /// <returns>DataSet com dados do usuário</returns>
        public DataSet GetUserData(Guid guidUser)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                objArgsList[0] = guidUser;

                // Executa o procedimento para obter os dados do usuário
                objDataSet = dbSQL.ExecuteDataSet("usp_tblCRMUsers_Sel", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Insere dados do anexo a ser enviado
        /// </summary>
        /// <param name="guidDocFolder">Guid da pasta do documento correspondente ao objeto que o mesmo estará vinculado</param>
        /// <param name="guidUser">Guid do fornecedor</param>
        /// <param name="strPhysicalPath">Caminho físico do documento</param>
        /// <param name="strVirtualPath">Caminho virtual do documento</param>
        /// <param name="strName">Nome do documento</param>
        /// <param name="strHash">Hash do documento</param>
        /// <param name="strSignature">Assinatura do documento referente a assinatura do hash do documento</param>
        /// <param name="strSignatureTimeStamp">TimeStamp da assinatura do hash do documento</param>
        /// <param name="strTitle">Título do documento</param>
        /// <param name="intDocType">Tipo do documento</param>
        /// <param name="lngSize">Tamanho do documento</param>
        /// <param name="strPublicKey">Chave pública de assinatura do documento</param>
        /// <param name="strUTC">Hora local da assinatura</param>
        /// <param name="strCertInfo">Informações do certificado utilizado para assinatura</param>
        /// <param name="bytState">Status do arquivo</param>
        /// <returns>DataSet com o ID da linha inserida</returns>
        public DataSet InsertAttachment(Guid guidDocFolder, Guid guidUser, string strPhysicalPath, string strVirtualPath, string strName, string strHash, string strSignature, string strSignatureTimeStamp, string strTitle, int intDocType, long lngSize, string strPublicKey, string strUTC, string strCertInfo, sbyte bytState)
        {
            // The inserted row's id comes back in the DataSet. On a swallowed error the result is
            // null, so callers cannot tell a failed insert from one that returned nothing unless
            // they check for null.
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos
                object[] objArgsList = new object[15];
                // The fifteen values are bound to usp_tblRFXDoc_Ins by position. Adding, removing
                // or reordering one here means changing the procedure's parameter list in the same
                // way, or values land in the wrong columns without any error.
                objArgsList[0] = guidDocFolder;
                objArgsList[1] = guidUser;
                objArgsList[2] = strPhysicalPath;
                objArgsList[3] = strVirtualPath;
                objArgsList[4] = strName;
                objArgsList[5] = strHash;
                objArgsList[6] = strSignature;
                objArgsList[7] = strSignatureTimeStamp;
                objArgsList[8] = strTitle;
                // The document type goes as an int and the size as a long. The procedure
                // parameters must accept those ranges, or the call fails at execution time.
                objArgsList[9] = intDocType;
                objArgsList[10] = lngSize;
                objArgsList[11] = strPublicKey;
                objArgsList[12] = strUTC;
                objArgsList[13] = strCertInfo;
                // The state travels as a signed byte, so only values from -128 to 127 can be
                // expressed from this side.
                objArgsList[14] = bytState;

                // Executa o procedimento para insere um novo anexo
                objDataSet = dbSQL.ExecuteDataSet("usp_tblRFXDoc_Ins", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }

            return objDataSet;
        }

        /// <summary>
        /// Finaliza envio do anexo
        /// </summary>
        /// <param name="lngDocId">Id do documento</param>
        /// <param name="strCaminhoVirtual">Caminho virtual</param>
        /// <param name="strCaminhoFisico">Caminho físico</param>
        /// <param name="chrChecksum">Checksum do documento gerado no servidor</param>
        public void FinishUpload(long lngDocId, string strCaminhoVirtual, string strCaminhoFisico, char[] chrChecksum)
        {
            try
            {
                // Executa o procedimento para atualizar o status do envio do anexo
                dbSQL.ExecuteNonQuery("usp_tblRFXDoc_FinishUpload", lngDocId, strCaminhoVirtual, strCaminhoFisico, chrChecksum);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }
        }

        /// <summary>
        /// Verifica se usuário tem acesso a determinado perfil
        /// </summary>
        /// <param name="intRoleId">Identificador do perfil</param>
        /// <param name="strGuidUser">Guid do fornecedor</param>
        public DataSet CheckPermition(int intRoleId, string strGuidUser)
        {
            DataSet objDataSet = null;

            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[2];
                // The role id comes first and the user Guid second, passed as a string. The
                // procedure receives whatever text the caller supplies, with no Guid parsing done
                // here.
                objArgsList[0] = intRoleId;
                objArgsList[1] = strGuidUser;

                // Executa o procedimento
                objDataSet = dbSQL.ExecuteDataSet("usp_tblGSRAuthorizations_HasPermition", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }
            return objDataSet;
        }


        /// <summary>
        /// Consulta os dados do certificado designado para assinar o documento do REQUEST
        /// </summary>
        /// <param name="RequestId">numRequestIDFK</param>
        /// <returns>DataSet com dados do certificado</returns>
        public DataSet GetRequestDigitalCertificate(long RequestId)
        {
            DataSet objDataSet = null;
            try
            {
                // Monta lista de argumentos para procedimento
                object[] objArgsList = new object[1];
                
                // The request id is the only argument. The certificate data, if any, is in the
                // returned DataSet; a request with no designated certificate yields empty tables
                // rather than an exception.
                objArgsList[0] = RequestId;

                // Executa o procedimento
                objDataSet = dbSQL.ExecuteDataSet("USP_tblRFXrequestDigitalCertificatesLnk_SELBynumRequestIDFK", objArgsList);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, "Interface DataAccess Layer"))
                    throw;
            }
            return objDataSet;
        }

    }
}
