-- The databases of the back end: the certificate IDs that the Certificate Manager stores for the
-- manufacturer and the supplier, and the purchase orders' correlation with BizTalk.
CREATE DATABASE dbManufacturerCertificates
GO
USE dbManufacturerCertificates
GO
CREATE TABLE signing_id (certificateID nvarchar(100) NOT NULL)
GO
CREATE TABLE encrypt_id (certificateID nvarchar(100) NOT NULL)
GO
INSERT INTO signing_id (certificateID) VALUES ('');
INSERT INTO encrypt_id (certificateID) VALUES ('');
GO
CREATE DATABASE dbSupplierCertificates
GO
USE dbSupplierCertificates
GO
CREATE TABLE signing_id (certificateID nvarchar(100) NOT NULL)
GO
CREATE TABLE encrypt_id (certificateID nvarchar(100) NOT NULL)
GO
INSERT INTO signing_id (certificateID) VALUES ('');
INSERT INTO encrypt_id (certificateID) VALUES ('');
GO
CREATE DATABASE dbPurchaseOrders
GO
USE dbPurchaseOrders
GO
CREATE TABLE tblCorrelationInfo (
	SkedId nvarchar(100) NOT NULL,
	QueueId nvarchar(100) NOT NULL,
	PurchaseOrderId nvarchar(100) NOT NULL
)
GO
CREATE PROCEDURE usp_CreateCorrelationInfo
	@SkedId nvarchar(100),
	@QueueId nvarchar(100),
	@PurchaseOrderId nvarchar(100)
AS
INSERT INTO tblCorrelationInfo (SkedId, QueueId, PurchaseOrderId) VALUES (@SkedId, @QueueId, @PurchaseOrderId)
GO
