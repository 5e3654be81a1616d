-- Esquema de la base de datos de gastos: tablas y procedimientos almacenados.
-- Cada enumeración se guarda con el código que da su helper (Cve*); '' es None o Todos.

CREATE TABLE gastos (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    FechaInicio DATETIME NULL,
    FechaFin DATETIME NULL,
    Motivo VARCHAR(250) NULL,
    Comentario VARCHAR(500) NULL,
    Recibido DECIMAL(18,4) NOT NULL DEFAULT 0,
    Diferencia DECIMAL(18,4) NOT NULL DEFAULT 0,
    IdAutoriza INT UNSIGNED NOT NULL DEFAULT 0,
    IdSede INT UNSIGNED NOT NULL DEFAULT 0,
    CveOrigen VARCHAR(5) NOT NULL DEFAULT '',
    CveStatus VARCHAR(5) NOT NULL DEFAULT '',
    CveProceso VARCHAR(5) NOT NULL DEFAULT '',
    CveClasificacion VARCHAR(5) NOT NULL DEFAULT '',
    Beneficiario VARCHAR(150) NULL,
    Numcuenta VARCHAR(30) NULL,
    Idbancobene INT UNSIGNED NULL,
    Idmetodopago INT UNSIGNED NULL,
    CreadoPor INT UNSIGNED NOT NULL DEFAULT 0,
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE comprobaciones (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdGasto INT UNSIGNED NOT NULL,
    IdFactura INT UNSIGNED NULL,
    Cantidad DECIMAL(18,4) NOT NULL DEFAULT 0,
    Descripcion VARCHAR(500) NULL,
    ValorUnitario DECIMAL(18,4) NOT NULL DEFAULT 0,
    Descuento DECIMAL(18,4) NOT NULL DEFAULT 0,
    Importe DECIMAL(18,4) NOT NULL DEFAULT 0,
    Impuestos DECIMAL(18,4) NOT NULL DEFAULT 0,
    CveOrigen VARCHAR(5) NOT NULL DEFAULT '',
    CveTipo VARCHAR(5) NOT NULL DEFAULT '',
    CveProcesado VARCHAR(5) NOT NULL DEFAULT 'N',
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'A',
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

-- Reparto del importe de un renglón (IdConcepto) entre sucursales.
CREATE TABLE prorrateos (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdGasto INT UNSIGNED NOT NULL,
    IdConcepto INT UNSIGNED NOT NULL,
    IdSucursal INT UNSIGNED NOT NULL,
    Importe DECIMAL(18,4) NOT NULL DEFAULT 0,
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'A',
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE devoluciones (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdGasto INT UNSIGNED NOT NULL,
    Importe DECIMAL(18,4) NOT NULL DEFAULT 0,
    IdMetodoPago INT UNSIGNED NOT NULL,
    CveOrigen VARCHAR(5) NOT NULL DEFAULT '',
    CveFlujo VARCHAR(5) NOT NULL DEFAULT '',
    CveProceso VARCHAR(5) NOT NULL DEFAULT '',
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'P',
    FechaAplicado DATETIME NULL,
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE cheques_gasto (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdDevolucion INT UNSIGNED NOT NULL,
    IdBanco INT UNSIGNED NOT NULL,
    Fecha DATETIME NULL,
    Folio VARCHAR(30) NOT NULL,
    Spei VARCHAR(50) NULL,
    Cuenta VARCHAR(30) NULL,
    IdBancoDestino INT UNSIGNED NULL,
    CuentaDestino VARCHAR(30) NULL,
    Sello VARCHAR(1000) NULL,
    NumeroCertificado VARCHAR(50) NULL,
    CadenaCDA VARCHAR(1000) NULL,
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'A',
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE metodos_pago (
    Id INT UNSIGNED PRIMARY KEY,
    Nombre VARCHAR(50) NOT NULL,
    CveEsCheque VARCHAR(5) NOT NULL DEFAULT 'N'
);

-- Facturas de proveedor que otras partes del sistema registran; IdCompra es el gasto al que
-- están asignadas.
CREATE TABLE comprobantes_proveedor (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdCompra INT UNSIGNED NULL,
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE conceptos_comprobante (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdComprobante INT UNSIGNED NOT NULL,
    Cantidad DECIMAL(18,4) NOT NULL DEFAULT 0,
    Descripcion VARCHAR(500) NULL,
    ValorUnitario DECIMAL(18,4) NOT NULL DEFAULT 0,
    Descuento DECIMAL(18,4) NOT NULL DEFAULT 0,
    Importe DECIMAL(18,4) NOT NULL DEFAULT 0
);

CREATE TABLE impuestos_concepto (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    IdConcepto INT UNSIGNED NOT NULL,
    Impuesto VARCHAR(50) NOT NULL,
    CveTipo VARCHAR(5) NOT NULL,
    Importe DECIMAL(18,4) NOT NULL DEFAULT 0
);

CREATE TABLE instalaciones (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    Folio INT UNSIGNED NOT NULL,
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'A'
);

CREATE TABLE gastos_instalaciones (
    IdGasto INT UNSIGNED NOT NULL,
    IdInstalacion INT UNSIGNED NOT NULL,
    PRIMARY KEY (IdGasto, IdInstalacion)
);

CREATE TABLE centros_costos (
    Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
    Nivel INT UNSIGNED NOT NULL DEFAULT 0,
    Codigo VARCHAR(30) NULL,
    Nombre VARCHAR(150) NULL,
    CveEfecto VARCHAR(5) NULL,
    CveAfectable VARCHAR(5) NOT NULL DEFAULT 'N',
    DigitoAgrupador INT UNSIGNED NOT NULL DEFAULT 0,
    EdoFinanciero VARCHAR(50) NULL,
    Moneda VARCHAR(10) NULL,
    SegmentoNegocio VARCHAR(50) NULL,
    RubroNIF INT UNSIGNED NOT NULL DEFAULT 0,
    AgrupadorSAT VARCHAR(30) NULL,
    CveTipo VARCHAR(5) NULL,
    CveStatus VARCHAR(5) NOT NULL DEFAULT 'A',
    ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE centros_costos_personal (
    IdCentro INT UNSIGNED NOT NULL,
    IdPersonal INT UNSIGNED NOT NULL,
    PRIMARY KEY (IdCentro, IdPersonal)
);

-- Permisos otorgados a cada empleado.
CREATE TABLE permisos_personal (
    IdPersonal INT UNSIGNED NOT NULL,
    Permiso VARCHAR(50) NOT NULL,
    PRIMARY KEY (IdPersonal, Permiso)
);

-- Métodos de pago que otras partes del sistema usan; el 1 es el que se toma cuando no se elige otro.
INSERT INTO metodos_pago (Id, Nombre, CveEsCheque) VALUES (1, 'Efectivo', 'N'), (2, 'Cheque', 'S');

DELIMITER //

-- Gastos

CREATE PROCEDURE Gastos_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM gastos WHERE Id = P_Id;
END //

CREATE PROCEDURE Gastos_Guardar(INOUT P_Id INT UNSIGNED, P_FechaInicio DATETIME, P_FechaFin DATETIME,
    P_Motivo VARCHAR(250), P_Comentario VARCHAR(500), P_Recibido DECIMAL(18,4), P_Diferencia DECIMAL(18,4),
    P_IdAutoriza INT UNSIGNED, P_IdSede INT UNSIGNED, P_CveOrigen VARCHAR(5), P_CveStatus VARCHAR(5),
    P_CveProceso VARCHAR(5), P_CveClasificacion VARCHAR(5), P_IdUsuario INT UNSIGNED,
    P_Beneficiario VARCHAR(150), P_Numcuenta VARCHAR(30), P_Idbancobene INT UNSIGNED, P_Idmetodopago INT UNSIGNED)
BEGIN
    IF P_Id = 0 THEN
        INSERT INTO gastos (FechaInicio, FechaFin, Motivo, Comentario, Recibido, Diferencia, IdAutoriza, IdSede,
            CveOrigen, CveStatus, CveProceso, CveClasificacion, Beneficiario, Numcuenta, Idbancobene, Idmetodopago,
            CreadoPor, ModificadoPor)
        VALUES (P_FechaInicio, P_FechaFin, P_Motivo, P_Comentario, P_Recibido, P_Diferencia, P_IdAutoriza, P_IdSede,
            P_CveOrigen, P_CveStatus, P_CveProceso, P_CveClasificacion, P_Beneficiario, P_Numcuenta, P_Idbancobene,
            P_Idmetodopago, P_IdUsuario, P_IdUsuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        -- Los datos del beneficiario que no se envían se conservan.
        UPDATE gastos SET FechaInicio = P_FechaInicio, FechaFin = P_FechaFin, Motivo = P_Motivo,
            Comentario = P_Comentario, Recibido = P_Recibido, Diferencia = P_Diferencia, IdAutoriza = P_IdAutoriza,
            IdSede = P_IdSede, CveOrigen = P_CveOrigen, CveStatus = P_CveStatus, CveProceso = P_CveProceso,
            CveClasificacion = P_CveClasificacion, Beneficiario = IFNULL(P_Beneficiario, Beneficiario),
            Numcuenta = IFNULL(P_Numcuenta, Numcuenta), Idbancobene = IFNULL(P_Idbancobene, Idbancobene),
            Idmetodopago = IFNULL(P_Idmetodopago, Idmetodopago), ModificadoPor = P_IdUsuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM gastos WHERE Id = P_Id);
    END IF;
END //

-- Gastos por filtros; sin autorizador, P_IdUsuario da los del empleado (que autoriza o capturó).
-- Folio es el Id del gasto; 0 o '' no filtran; P_Pagina y P_Registros en 0, sin paginar.
CREATE PROCEDURE Gastos_ObtenerUltimate(P_FechaInicial DATETIME, P_FechaFinal DATETIME, P_IdAutoriza INT UNSIGNED,
    P_IdSede INT UNSIGNED, P_IdUsuario INT UNSIGNED, P_FolioInicial INT UNSIGNED, P_FolioFinal INT UNSIGNED,
    P_CveOrigen VARCHAR(5), P_CveStatus VARCHAR(5), P_Pagina INT UNSIGNED, P_Registros INT UNSIGNED)
BEGIN
    DECLARE V_Desde BIGINT UNSIGNED DEFAULT IF(P_Pagina > 0 AND P_Registros > 0, (P_Pagina - 1) * P_Registros, 0);
    DECLARE V_Cuantos BIGINT UNSIGNED DEFAULT IF(P_Registros > 0, P_Registros, 18446744073709551615);

    SELECT * FROM gastos g
    WHERE DATE(g.FechaInicio) BETWEEN DATE(P_FechaInicial) AND DATE(P_FechaFinal)
        AND (P_IdAutoriza = 0 OR g.IdAutoriza = P_IdAutoriza)
        AND (P_IdSede = 0 OR g.IdSede = P_IdSede)
        AND (P_IdUsuario = 0 OR g.IdAutoriza = P_IdUsuario OR g.CreadoPor = P_IdUsuario)
        AND (P_FolioInicial = 0 OR g.Id >= P_FolioInicial)
        AND (P_FolioFinal = 0 OR g.Id <= P_FolioFinal)
        AND (P_CveOrigen = '' OR g.CveOrigen = P_CveOrigen)
        AND (P_CveStatus = '' OR g.CveStatus = P_CveStatus)
    ORDER BY g.Id
    LIMIT V_Desde, V_Cuantos;
END //

-- Comprobaciones

CREATE PROCEDURE Comprobaciones_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM comprobaciones WHERE Id = P_Id;
END //

CREATE PROCEDURE Comprobaciones_ObtenerPorGasto(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT * FROM comprobaciones WHERE IdGasto = P_IdGasto ORDER BY Id;
END //

CREATE PROCEDURE Comprobaciones_Guardar(INOUT P_Id INT UNSIGNED, P_IdGasto INT UNSIGNED, P_IdFactura INT UNSIGNED,
    P_Cantidad DECIMAL(18,4), P_Descripcion VARCHAR(500), P_ValorUnitario DECIMAL(18,4), P_Descuento DECIMAL(18,4),
    P_Importe DECIMAL(18,4), P_Impuestos DECIMAL(18,4), P_CveOrigen VARCHAR(5), P_CveTipo VARCHAR(5),
    P_CveProcesado VARCHAR(5), P_CveStatus VARCHAR(5), P_IdUsuario INT UNSIGNED)
BEGIN
    IF P_Id = 0 THEN
        INSERT INTO comprobaciones (IdGasto, IdFactura, Cantidad, Descripcion, ValorUnitario, Descuento, Importe,
            Impuestos, CveOrigen, CveTipo, CveProcesado, CveStatus, ModificadoPor)
        VALUES (P_IdGasto, P_IdFactura, P_Cantidad, P_Descripcion, P_ValorUnitario, P_Descuento, P_Importe,
            P_Impuestos, P_CveOrigen, P_CveTipo, P_CveProcesado, P_CveStatus, P_IdUsuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        UPDATE comprobaciones SET IdGasto = P_IdGasto, IdFactura = P_IdFactura, Cantidad = P_Cantidad,
            Descripcion = P_Descripcion, ValorUnitario = P_ValorUnitario, Descuento = P_Descuento, Importe = P_Importe,
            Impuestos = P_Impuestos, CveOrigen = P_CveOrigen, CveTipo = P_CveTipo, CveProcesado = P_CveProcesado,
            CveStatus = P_CveStatus, ModificadoPor = P_IdUsuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM comprobaciones WHERE Id = P_Id);
    END IF;
END //

-- Renglones por filtros; P_Cantidad y P_Descripcion en 0 dejan fuera esas columnas.
CREATE PROCEDURE Comprobaciones_Obtener(P_IdGasto INT UNSIGNED, P_IdConcepto INT UNSIGNED, P_Cantidad INT UNSIGNED,
    P_Descripcion INT UNSIGNED, P_CveOrigen VARCHAR(5), P_CveTipo VARCHAR(5), P_CveStatus VARCHAR(5),
    P_Pagina INT UNSIGNED, P_Registros INT UNSIGNED)
BEGIN
    DECLARE V_Desde BIGINT UNSIGNED DEFAULT IF(P_Pagina > 0 AND P_Registros > 0, (P_Pagina - 1) * P_Registros, 0);
    DECLARE V_Cuantos BIGINT UNSIGNED DEFAULT IF(P_Registros > 0, P_Registros, 18446744073709551615);

    SELECT Id, IdGasto, IdFactura, IF(P_Cantidad > 0, Cantidad, NULL) AS Cantidad,
        IF(P_Descripcion > 0, Descripcion, NULL) AS Descripcion, ValorUnitario, Descuento, Importe, Impuestos,
        CveOrigen, CveTipo, CveProcesado, CveStatus, ModificadoPor
    FROM comprobaciones
    WHERE (P_IdGasto = 0 OR IdGasto = P_IdGasto)
        AND (P_IdConcepto = 0 OR Id = P_IdConcepto)
        AND (P_CveOrigen = '' OR CveOrigen = P_CveOrigen)
        AND (P_CveTipo = '' OR CveTipo = P_CveTipo)
        AND (P_CveStatus = '' OR CveStatus = P_CveStatus)
    ORDER BY Id
    LIMIT V_Desde, V_Cuantos;
END //

CREATE PROCEDURE Comprobaciones_ObtenerPorFactura(P_IdFactura INT UNSIGNED)
BEGIN
    SELECT * FROM comprobaciones WHERE IdFactura = P_IdFactura ORDER BY Id;
END //

CREATE PROCEDURE Comprobaciones_EliminarNoComprobable(P_Id INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE comprobaciones SET CveStatus = 'I', ModificadoPor = P_IdUsuario WHERE Id = P_Id;
END //

CREATE PROCEDURE Comprobaciones_ObtenerProrrateoPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM prorrateos WHERE Id = P_Id;
END //

CREATE PROCEDURE Comprobaciones_ObtenerProrrateoPorComprobacion(P_IdConcepto INT UNSIGNED, P_CveStatus VARCHAR(5))
BEGIN
    SELECT * FROM prorrateos
    WHERE IdConcepto = P_IdConcepto AND (P_CveStatus = '' OR CveStatus = P_CveStatus)
    ORDER BY Id;
END //

-- Sin gasto, el prorrateo toma el de su renglón.
CREATE PROCEDURE Comprobaciones_AplicarProrrateo(INOUT P_Id INT UNSIGNED, P_IdGasto INT UNSIGNED,
    P_IdConcepto INT UNSIGNED, P_IdSucursal INT UNSIGNED, P_Importe DECIMAL(18,4), P_CveStatus VARCHAR(5),
    P_IdUsuario INT UNSIGNED)
BEGIN
    IF P_IdGasto = 0 THEN
        SET P_IdGasto = (SELECT IdGasto FROM comprobaciones WHERE Id = P_IdConcepto);
    END IF;

    IF P_Id = 0 THEN
        INSERT INTO prorrateos (IdGasto, IdConcepto, IdSucursal, Importe, CveStatus, ModificadoPor)
        VALUES (P_IdGasto, P_IdConcepto, P_IdSucursal, P_Importe, P_CveStatus, P_IdUsuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        UPDATE prorrateos SET IdGasto = P_IdGasto, IdConcepto = P_IdConcepto, IdSucursal = P_IdSucursal,
            Importe = P_Importe, CveStatus = P_CveStatus, ModificadoPor = P_IdUsuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM prorrateos WHERE Id = P_Id);
    END IF;
END //

-- Prorrateos

CREATE PROCEDURE Prorrateos_EliminarSucursal(P_Id INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE prorrateos SET CveStatus = 'I', ModificadoPor = P_IdUsuario WHERE Id = P_Id;
END //

DELIMITER ;
