-- Tables and stored procedures of FileTransferDataAccess, for MariaDB (the procedures ran on
-- SQL Server). Each procedure takes its parameters in the order the method binds its values.
-- Loading the file again replaces everything.

-- Requests, purchase orders and quotes of a supplier (guidEntityIDFK); the documents of each
-- are the tblRFXDoc rows in its document folder (guidDocFolder).
CREATE OR REPLACE TABLE tblRFXConcurso (
    numRequestID BIGINT AUTO_INCREMENT PRIMARY KEY,
    guidEntityIDFK CHAR(36) NOT NULL,
    strReference VARCHAR(50) NOT NULL,
    guidDocFolder CHAR(36)
);

CREATE OR REPLACE TABLE tblRFXEncomenda (
    numPurchaseOrderID BIGINT AUTO_INCREMENT PRIMARY KEY,
    guidEntityIDFK CHAR(36) NOT NULL,
    numClientEncID BIGINT NOT NULL,
    strReference VARCHAR(50) NOT NULL,
    guidDocFolder CHAR(36)
);

CREATE OR REPLACE TABLE tblRFXProposta (
    numQuoteID BIGINT AUTO_INCREMENT PRIMARY KEY,
    guidEntityIDFK CHAR(36) NOT NULL,
    strReference VARCHAR(50) NOT NULL,
    guidDocFolder CHAR(36)
);

-- bytState: 0 while the upload runs, 1 once usp_tblRFXDoc_FinishUpload has finished it.
CREATE OR REPLACE TABLE tblRFXDoc (
    numDocID BIGINT AUTO_INCREMENT PRIMARY KEY,
    guidDocFolder CHAR(36) NOT NULL,
    guidUser CHAR(36) NOT NULL,
    strPhysicalPath VARCHAR(500),
    strVirtualPath VARCHAR(500),
    strName VARCHAR(255) NOT NULL,
    strHash VARCHAR(128),
    strSignature TEXT,
    strSignatureTimeStamp VARCHAR(100),
    strTitle VARCHAR(255),
    intDocType INT,
    numSize BIGINT,
    strPublicKey TEXT,
    strUTC VARCHAR(50),
    strCertInfo TEXT,
    bytState TINYINT NOT NULL,
    strChecksum VARCHAR(128)
);

CREATE OR REPLACE TABLE tblAPIEntitiesInterface (
    guidAuthorizationIDFK CHAR(36) NOT NULL,
    guidEntityIDFK CHAR(36) NOT NULL,
    strParamName VARCHAR(100) NOT NULL,
    strParamValue VARCHAR(1000)
);

CREATE OR REPLACE TABLE tblCRMUsers (
    guidUserID CHAR(36) PRIMARY KEY,
    guidEntityIDFK CHAR(36) NOT NULL,
    strName VARCHAR(255)
);

CREATE OR REPLACE TABLE tblGSRAuthorizations (
    numRoleIDFK INT NOT NULL,
    guidUserIDFK CHAR(36) NOT NULL
);

CREATE OR REPLACE TABLE tblRFXrequestDigitalCertificatesLnk (
    numRequestIDFK BIGINT NOT NULL,
    strCertificateSerial VARCHAR(100)
);

CREATE OR REPLACE PROCEDURE usp_tblRFXConcurso_GetDataByReference(guidEntityId CHAR(36), strObjectReference VARCHAR(50))
    SELECT * FROM tblRFXConcurso WHERE guidEntityIDFK = guidEntityId AND strReference = strObjectReference;

CREATE OR REPLACE PROCEDURE usp_tblRFXEncomenda_GetDataByReference(guidEntityId CHAR(36), lngClientEncId BIGINT)
    SELECT * FROM tblRFXEncomenda WHERE guidEntityIDFK = guidEntityId AND numClientEncID = lngClientEncId;

CREATE OR REPLACE PROCEDURE usp_tblRFXProposta_Ver(lngPropostaId BIGINT)
    SELECT * FROM tblRFXProposta WHERE numQuoteID = lngPropostaId;

CREATE OR REPLACE PROCEDURE usp_tblRFXDoc_GetPurchaseOrderFileListData(guidEntityId CHAR(36), strObjectReference VARCHAR(50))
    SELECT d.* FROM tblRFXEncomenda e JOIN tblRFXDoc d ON d.guidDocFolder = e.guidDocFolder
    WHERE e.guidEntityIDFK = guidEntityId AND e.strReference = strObjectReference;

CREATE OR REPLACE PROCEDURE usp_tblRFXDoc_GetQuoteFileListData(intQuoteId BIGINT)
    SELECT d.* FROM tblRFXProposta p JOIN tblRFXDoc d ON d.guidDocFolder = p.guidDocFolder
    WHERE p.numQuoteID = intQuoteId;

CREATE OR REPLACE PROCEDURE usp_tblRFXDoc_Sel(lngDocId BIGINT)
    SELECT * FROM tblRFXDoc WHERE numDocID = lngDocId;

DELIMITER //
CREATE OR REPLACE PROCEDURE usp_tblRFXDoc_Ins(guidDocFolder CHAR(36), guidUser CHAR(36), strPhysicalPath VARCHAR(500),
    strVirtualPath VARCHAR(500), strName VARCHAR(255), strHash VARCHAR(128), strSignature TEXT,
    strSignatureTimeStamp VARCHAR(100), strTitle VARCHAR(255), intDocType INT, lngSize BIGINT, strPublicKey TEXT,
    strUTC VARCHAR(50), strCertInfo TEXT, bytState TINYINT)
BEGIN
    INSERT INTO tblRFXDoc (guidDocFolder, guidUser, strPhysicalPath, strVirtualPath, strName, strHash, strSignature,
        strSignatureTimeStamp, strTitle, intDocType, numSize, strPublicKey, strUTC, strCertInfo, bytState)
    VALUES (guidDocFolder, guidUser, strPhysicalPath, strVirtualPath, strName, strHash, strSignature,
        strSignatureTimeStamp, strTitle, intDocType, lngSize, strPublicKey, strUTC, strCertInfo, bytState);
    SELECT CAST(LAST_INSERT_ID() AS SIGNED) AS numDocID;
END //
DELIMITER ;

CREATE OR REPLACE PROCEDURE usp_tblRFXDoc_FinishUpload(lngDocId BIGINT, strCaminhoVirtual VARCHAR(500),
    strCaminhoFisico VARCHAR(500), chrChecksum VARCHAR(128))
    UPDATE tblRFXDoc SET strVirtualPath = strCaminhoVirtual, strPhysicalPath = strCaminhoFisico,
        strChecksum = chrChecksum, bytState = 1
    WHERE numDocID = lngDocId;

CREATE OR REPLACE PROCEDURE usp_tblAPIEntitiesInterface_GetEntityDataByAuthorizationId(guidAuthorizationId CHAR(36))
    SELECT * FROM tblAPIEntitiesInterface WHERE guidAuthorizationIDFK = guidAuthorizationId;

CREATE OR REPLACE PROCEDURE usp_tblCRMUsers_Sel(guidUser CHAR(36))
    SELECT * FROM tblCRMUsers WHERE guidUserID = guidUser;

-- intObjectType: 1 a request, 2 a purchase order, 3 a quote. bitHasAccess is 1 when the entity
-- holds an object of that type with that reference, else 0.
CREATE OR REPLACE PROCEDURE usp_VerifyObjectAccessPermission(guidEntity CHAR(36), intObjectType INT, strObjectReference VARCHAR(50))
    SELECT CASE intObjectType
        WHEN 1 THEN EXISTS (SELECT 1 FROM tblRFXConcurso WHERE guidEntityIDFK = guidEntity AND strReference = strObjectReference)
        WHEN 2 THEN EXISTS (SELECT 1 FROM tblRFXEncomenda WHERE guidEntityIDFK = guidEntity AND strReference = strObjectReference)
        WHEN 3 THEN EXISTS (SELECT 1 FROM tblRFXProposta WHERE guidEntityIDFK = guidEntity AND strReference = strObjectReference)
        ELSE 0 END AS bitHasAccess;

CREATE OR REPLACE PROCEDURE usp_tblGSRAuthorizations_HasPermition(intRoleId INT, strGuidUser CHAR(36))
    SELECT * FROM tblGSRAuthorizations WHERE numRoleIDFK = intRoleId AND guidUserIDFK = strGuidUser;

CREATE OR REPLACE PROCEDURE USP_tblRFXrequestDigitalCertificatesLnk_SELBynumRequestIDFK(RequestId BIGINT)
    SELECT * FROM tblRFXrequestDigitalCertificatesLnk WHERE numRequestIDFK = RequestId;
