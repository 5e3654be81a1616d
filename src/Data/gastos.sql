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

-- Gastos sobre los que puede actuar la operación (G: Capturando o ReCreado; C: Devuelto o
-- Comprobando; P: Autorizado o ADevolver) que tienen devoluciones del proceso y de alguno de los
-- status de pago dados (códigos separados por comas).
CREATE PROCEDURE Gastos_ObtenerPorProcesoStatusPagosUltimate(P_FechaInicial DATETIME, P_FechaFinal DATETIME,
    P_IdAutoriza INT UNSIGNED, P_IdSede INT UNSIGNED, P_FolioInicial INT UNSIGNED, P_FolioFinal INT UNSIGNED,
    P_CveOperacion VARCHAR(5), P_CveOrigen VARCHAR(5), P_CveStatus VARCHAR(5), P_CveProceso VARCHAR(5),
    P_CveStatusPago VARCHAR(50), P_Pagina INT UNSIGNED, P_Registros INT UNSIGNED)
BEGIN
    DECLARE V_Desde BIGINT UNSIGNED DEFAULT IF(P_Pagina > 0 AND P_Registros > 0, (P_Pagina - 1) * P_Registros, 0);
    DECLARE V_Cuantos BIGINT UNSIGNED DEFAULT IF(P_Registros > 0, P_Registros, 18446744073709551615);

    SELECT * FROM gastos g
    WHERE DATE(g.FechaInicio) BETWEEN DATE(P_FechaInicial) AND DATE(P_FechaFinal)
        AND (P_IdAutoriza = 0 OR g.IdAutoriza = P_IdAutoriza)
        AND (P_IdSede = 0 OR g.IdSede = P_IdSede)
        AND (P_FolioInicial = 0 OR g.Id >= P_FolioInicial)
        AND (P_FolioFinal = 0 OR g.Id <= P_FolioFinal)
        AND (P_CveOrigen = '' OR g.CveOrigen = P_CveOrigen)
        AND (P_CveStatus = '' OR g.CveStatus = P_CveStatus)
        AND CASE P_CveOperacion
            WHEN 'G' THEN g.CveStatus IN ('C', 'R')
            WHEN 'C' THEN g.CveStatus IN ('D', 'O')
            WHEN 'P' THEN g.CveStatus IN ('A', 'V')
            ELSE TRUE END
        AND ((P_CveProceso = '' AND P_CveStatusPago = '') OR EXISTS (SELECT 1 FROM devoluciones d
            WHERE d.IdGasto = g.Id AND (P_CveProceso = '' OR d.CveProceso = P_CveProceso)
                AND (P_CveStatusPago = '' OR FIND_IN_SET(d.CveStatus, P_CveStatusPago))))
    ORDER BY g.Id
    LIMIT V_Desde, V_Cuantos;
END //

CREATE PROCEDURE Gastos_Procesar(INOUT P_Id INT UNSIGNED, P_CveStatus VARCHAR(5), P_CveProceso VARCHAR(5),
    P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE gastos SET CveStatus = P_CveStatus, CveProceso = P_CveProceso, ModificadoPor = P_IdUsuario WHERE Id = P_Id;
    SET P_Id = (SELECT Id FROM gastos WHERE Id = P_Id);
END //

CREATE PROCEDURE Gastos_Autorizar(P_IdGasto INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE gastos SET CveStatus = 'A', ModificadoPor = P_IdUsuario WHERE Id = P_IdGasto;
END //

-- Una factura libre (sin IdCompra) se asigna al gasto; P_Id da la factura, o 0 si no se asignó.
CREATE PROCEDURE Gastos_AsignarFactura(INOUT P_Id INT UNSIGNED, P_IdFactura INT UNSIGNED, P_IdGasto INT UNSIGNED)
BEGIN
    UPDATE comprobantes_proveedor SET IdCompra = P_IdGasto WHERE Id = P_IdFactura AND IdCompra IS NULL;
    SET P_Id = IF(ROW_COUNT() > 0, P_IdFactura, 0);
END //

CREATE PROCEDURE Gastos_VerificarFacturaAsignada(P_IdFactura INT UNSIGNED)
BEGIN
    SELECT Id FROM comprobantes_proveedor WHERE Id = P_IdFactura AND IdCompra IS NOT NULL;
END //

CREATE PROCEDURE Gastos_ObtenerFacturasAsignadasPorGasto(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT * FROM comprobantes_proveedor WHERE IdCompra = P_IdGasto ORDER BY Id;
END //

-- Libera la factura (del gasto dado, si se da) y da de baja los renglones que salieron de ella.
CREATE PROCEDURE Gastos_DesasignarComprobante(P_IdFactura INT UNSIGNED, P_IdGasto INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE comprobaciones SET CveStatus = 'I', ModificadoPor = P_IdUsuario
    WHERE IdFactura = P_IdFactura AND (P_IdGasto IS NULL OR IdGasto = P_IdGasto);
    UPDATE comprobantes_proveedor SET IdCompra = NULL, ModificadoPor = P_IdUsuario
    WHERE Id = P_IdFactura AND (P_IdGasto IS NULL OR IdCompra = P_IdGasto);
END //

CREATE PROCEDURE Gastos_ObtenerInstalaciones(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT i.* FROM instalaciones i JOIN gastos_instalaciones gi ON gi.IdInstalacion = i.Id
    WHERE gi.IdGasto = P_IdGasto
    ORDER BY i.Id;
END //

CREATE PROCEDURE Gastos_ValidarInstalacionAsignada(P_Id INT UNSIGNED)
BEGIN
    SELECT IdGasto FROM gastos_instalaciones WHERE IdInstalacion = P_Id;
END //

CREATE PROCEDURE Gastos_TieneInstalaciones(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT COUNT(*) FROM gastos_instalaciones WHERE IdGasto = P_IdGasto;
END //

CREATE PROCEDURE Gastos_VincularInstalacion(P_IdGasto INT UNSIGNED, P_IdInstalacion INT UNSIGNED)
BEGIN
    INSERT INTO gastos_instalaciones (IdGasto, IdInstalacion) VALUES (P_IdGasto, P_IdInstalacion);
END //

CREATE PROCEDURE Gastos_DesasignarInstalaciones(P_IdGasto INT UNSIGNED)
BEGIN
    DELETE FROM gastos_instalaciones WHERE IdGasto = P_IdGasto;
END //

CREATE PROCEDURE Gastos_Cancelar(P_Id INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE gastos SET CveStatus = 'X', ModificadoPor = P_IdUsuario WHERE Id = P_Id;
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

-- Devoluciones

CREATE PROCEDURE Devoluciones_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM devoluciones WHERE Id = P_Id;
END //

CREATE PROCEDURE Devoluciones_ObtenerPorGasto(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT * FROM devoluciones WHERE IdGasto = P_IdGasto ORDER BY Id;
END //

-- P_CveStatus toma varios códigos separados por comas.
CREATE PROCEDURE Devoluciones_Obtener(P_IdGasto INT UNSIGNED, P_IdMetodoPago INT UNSIGNED, P_CveOrigen VARCHAR(5),
    P_CveFlujo VARCHAR(5), P_CveProceso VARCHAR(5), P_CveStatus VARCHAR(50))
BEGIN
    SELECT * FROM devoluciones
    WHERE (P_IdGasto = 0 OR IdGasto = P_IdGasto)
        AND (P_IdMetodoPago = 0 OR IdMetodoPago = P_IdMetodoPago)
        AND (P_CveOrigen = '' OR CveOrigen = P_CveOrigen)
        AND (P_CveFlujo = '' OR CveFlujo = P_CveFlujo)
        AND (P_CveProceso = '' OR CveProceso = P_CveProceso)
        AND (P_CveStatus = '' OR FIND_IN_SET(CveStatus, P_CveStatus))
    ORDER BY Id;
END //

CREATE PROCEDURE Devoluciones_Guardar(INOUT P_Id INT UNSIGNED, P_IdGasto INT UNSIGNED, P_Importe DECIMAL(18,4),
    P_IdMetodoPago INT UNSIGNED, P_FechaAplicado DATETIME, P_CveOrigen VARCHAR(5), P_CveFlujo VARCHAR(5),
    P_CveProceso VARCHAR(5), P_CveStatus VARCHAR(5), P_IdUsuario INT UNSIGNED)
BEGIN
    IF P_Id = 0 THEN
        INSERT INTO devoluciones (IdGasto, Importe, IdMetodoPago, FechaAplicado, CveOrigen, CveFlujo, CveProceso, CveStatus, ModificadoPor)
        VALUES (P_IdGasto, P_Importe, P_IdMetodoPago, P_FechaAplicado, P_CveOrigen, P_CveFlujo, P_CveProceso, P_CveStatus, P_IdUsuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        UPDATE devoluciones SET IdGasto = P_IdGasto, Importe = P_Importe, IdMetodoPago = P_IdMetodoPago,
            FechaAplicado = COALESCE(P_FechaAplicado, FechaAplicado), CveOrigen = P_CveOrigen, CveFlujo = P_CveFlujo,
            CveProceso = P_CveProceso, CveStatus = P_CveStatus, ModificadoPor = P_IdUsuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM devoluciones WHERE Id = P_Id);
    END IF;
END //

-- Aplica el pago del importe dado con el método dado.
CREATE PROCEDURE Devoluciones_Aplicar(INOUT P_Id INT UNSIGNED, P_Importe DECIMAL(18,4), P_IdMetodo INT UNSIGNED,
    P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE devoluciones SET Importe = P_Importe, IdMetodoPago = P_IdMetodo, CveStatus = 'L', FechaAplicado = NOW(),
        ModificadoPor = P_IdUsuario
    WHERE Id = P_Id;
    SET P_Id = (SELECT Id FROM devoluciones WHERE Id = P_Id);
END //

-- Quita el pago: la devolución vuelve a estar autorizada.
CREATE PROCEDURE Devoluciones_Desaplicar(P_Id INT UNSIGNED, P_IdUsuario INT UNSIGNED)
BEGIN
    UPDATE devoluciones SET CveStatus = 'A', FechaAplicado = NULL, ModificadoPor = P_IdUsuario WHERE Id = P_Id;
END //

-- Cheques de gasto

CREATE PROCEDURE ChequesGasto_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM cheques_gasto WHERE Id = P_Id;
END //

CREATE PROCEDURE ChequesGasto_ObtenerPorDevolucion(P_IdDevolucion INT UNSIGNED)
BEGIN
    SELECT * FROM cheques_gasto WHERE IdDevolucion = P_IdDevolucion AND CveStatus = 'A';
END //

CREATE PROCEDURE ChequesGasto_ObtenerPorFolio(P_IdBanco INT UNSIGNED, P_Folio VARCHAR(30))
BEGIN
    SELECT * FROM cheques_gasto WHERE IdBanco = P_IdBanco AND Folio = P_Folio AND CveStatus = 'A';
END //

CREATE PROCEDURE ChequesGasto_ObtenerPorGasto(P_IdGasto INT UNSIGNED)
BEGIN
    SELECT c.* FROM cheques_gasto c JOIN devoluciones d ON d.Id = c.IdDevolucion
    WHERE d.IdGasto = P_IdGasto AND c.CveStatus = 'A'
    ORDER BY c.Id;
END //

CREATE PROCEDURE ChequesGasto_Obtener(P_IdDevolucion INT UNSIGNED, P_IdBanco INT UNSIGNED, P_FechaInicial DATETIME,
    P_FechaFinal DATETIME, P_CveStatus VARCHAR(5), P_Pagina INT UNSIGNED, P_Registros INT UNSIGNED)
BEGIN
    DECLARE V_Desde BIGINT UNSIGNED DEFAULT IF(P_Pagina > 0 AND P_Registros > 0, (P_Pagina - 1) * P_Registros, 0);
    DECLARE V_Cuantos BIGINT UNSIGNED DEFAULT IF(P_Registros > 0, P_Registros, 18446744073709551615);

    SELECT * FROM cheques_gasto
    WHERE (P_IdDevolucion = 0 OR IdDevolucion = P_IdDevolucion)
        AND (P_IdBanco = 0 OR IdBanco = P_IdBanco)
        AND DATE(Fecha) BETWEEN DATE(P_FechaInicial) AND DATE(P_FechaFinal)
        AND (P_CveStatus = '' OR CveStatus = P_CveStatus)
    ORDER BY Id
    LIMIT V_Desde, V_Cuantos;
END //

CREATE PROCEDURE ChequesGasto_Guardar(INOUT P_Id INT UNSIGNED, P_IdDevolucion INT UNSIGNED, P_IdBanco INT UNSIGNED,
    P_Fecha DATETIME, P_Folio VARCHAR(30), P_Spei VARCHAR(50), P_Cuenta VARCHAR(30), P_IdBancoDestino INT UNSIGNED,
    P_CuentaDestino VARCHAR(30), P_Sello VARCHAR(1000), P_NumeroCertificado VARCHAR(50), P_CadenaCDA VARCHAR(1000),
    P_Usuario INT UNSIGNED)
BEGIN
    IF P_Id = 0 THEN
        INSERT INTO cheques_gasto (IdDevolucion, IdBanco, Fecha, Folio, Spei, Cuenta, IdBancoDestino, CuentaDestino,
            Sello, NumeroCertificado, CadenaCDA, ModificadoPor)
        VALUES (P_IdDevolucion, P_IdBanco, P_Fecha, P_Folio, P_Spei, P_Cuenta, P_IdBancoDestino, P_CuentaDestino,
            P_Sello, P_NumeroCertificado, P_CadenaCDA, P_Usuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        UPDATE cheques_gasto SET IdDevolucion = P_IdDevolucion, IdBanco = P_IdBanco, Fecha = P_Fecha, Folio = P_Folio,
            Spei = P_Spei, Cuenta = P_Cuenta, IdBancoDestino = P_IdBancoDestino, CuentaDestino = P_CuentaDestino,
            Sello = P_Sello, NumeroCertificado = P_NumeroCertificado, CadenaCDA = P_CadenaCDA, ModificadoPor = P_Usuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM cheques_gasto WHERE Id = P_Id);
    END IF;
END //

-- Da de baja el cheque de la devolución.
CREATE PROCEDURE ChequesGasto_Eliminar(P_IdDevolucion INT UNSIGNED)
BEGIN
    UPDATE cheques_gasto SET CveStatus = 'I' WHERE IdDevolucion = P_IdDevolucion;
END //

-- Instalaciones

-- Por id o, con P_PorFolio, también por folio; el id tiene preferencia.
CREATE PROCEDURE Instalaciones_Obtener(P_IdOFolio INT UNSIGNED, P_PorFolio BOOLEAN)
BEGIN
    SELECT * FROM instalaciones
    WHERE Id = P_IdOFolio OR (P_PorFolio AND Folio = P_IdOFolio)
    ORDER BY Id = P_IdOFolio DESC
    LIMIT 1;
END //

-- Facturas de proveedor

CREATE PROCEDURE ComprobantesProveedor_ObtenerConceptos(P_IdComprobante INT UNSIGNED)
BEGIN
    SELECT * FROM conceptos_comprobante WHERE IdComprobante = P_IdComprobante ORDER BY Id;
END //

CREATE PROCEDURE ComprobantesProveedor_ObtenerImpuestosPorConcepto(P_IdConcepto INT UNSIGNED)
BEGIN
    SELECT * FROM impuestos_concepto WHERE IdConcepto = P_IdConcepto ORDER BY Id;
END //

-- Centros de costos

CREATE PROCEDURE CentrosCostos_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM centros_costos WHERE Id = P_Id;
END //

-- 0, NULL o '' no filtran.
CREATE PROCEDURE CentrosCostos_Obtener(P_Nivel INT UNSIGNED, P_Codigo VARCHAR(30), P_Nombre VARCHAR(150),
    P_Efecto VARCHAR(5), P_DigitoAgrupador INT UNSIGNED, P_EdoFinanciero VARCHAR(50), P_Moneda VARCHAR(10),
    P_RubroNIF INT UNSIGNED, P_AgrupadorSAT VARCHAR(30), P_CveAfectable VARCHAR(5), P_CveStatus VARCHAR(5),
    P_Pagina INT UNSIGNED, P_Registros INT UNSIGNED)
BEGIN
    DECLARE V_Desde BIGINT UNSIGNED DEFAULT IF(P_Pagina > 0 AND P_Registros > 0, (P_Pagina - 1) * P_Registros, 0);
    DECLARE V_Cuantos BIGINT UNSIGNED DEFAULT IF(P_Registros > 0, P_Registros, 18446744073709551615);

    SELECT * FROM centros_costos
    WHERE (P_Nivel = 0 OR Nivel = P_Nivel)
        AND (IFNULL(P_Codigo, '') = '' OR Codigo = P_Codigo)
        AND (IFNULL(P_Nombre, '') = '' OR Nombre = P_Nombre)
        AND (IFNULL(P_Efecto, '') = '' OR CveEfecto = P_Efecto)
        AND (P_DigitoAgrupador = 0 OR DigitoAgrupador = P_DigitoAgrupador)
        AND (IFNULL(P_EdoFinanciero, '') = '' OR EdoFinanciero = P_EdoFinanciero)
        AND (IFNULL(P_Moneda, '') = '' OR Moneda = P_Moneda)
        AND (P_RubroNIF = 0 OR RubroNIF = P_RubroNIF)
        AND (IFNULL(P_AgrupadorSAT, '') = '' OR AgrupadorSAT = P_AgrupadorSAT)
        AND (P_CveAfectable = '' OR CveAfectable = P_CveAfectable)
        AND (P_CveStatus = '' OR CveStatus = P_CveStatus)
    ORDER BY Id
    LIMIT V_Desde, V_Cuantos;
END //

CREATE PROCEDURE CentrosCostos_ObtenerPorIdPersonal(P_IdPersonal INT UNSIGNED)
BEGIN
    SELECT c.* FROM centros_costos c JOIN centros_costos_personal cp ON cp.IdCentro = c.Id
    WHERE cp.IdPersonal = P_IdPersonal
    ORDER BY c.Id;
END //

CREATE PROCEDURE CentrosCostos_Guardar(INOUT P_Id INT UNSIGNED, P_Nivel INT UNSIGNED, P_Codigo VARCHAR(30),
    P_Nombre VARCHAR(150), P_CveEfecto VARCHAR(5), P_CveAfectable VARCHAR(5), P_DigitoAgrupador INT UNSIGNED,
    P_EdoFinanciero VARCHAR(50), P_Moneda VARCHAR(10), P_SegmentoNegocio VARCHAR(50), P_RubroNIF INT UNSIGNED,
    P_AgrupadorSAT VARCHAR(30), P_CveTipo VARCHAR(5), P_CveStatus VARCHAR(5), P_IdUsuario INT UNSIGNED)
BEGIN
    IF P_Id = 0 THEN
        INSERT INTO centros_costos (Nivel, Codigo, Nombre, CveEfecto, CveAfectable, DigitoAgrupador, EdoFinanciero,
            Moneda, SegmentoNegocio, RubroNIF, AgrupadorSAT, CveTipo, CveStatus, ModificadoPor)
        VALUES (P_Nivel, P_Codigo, P_Nombre, P_CveEfecto, P_CveAfectable, P_DigitoAgrupador, P_EdoFinanciero,
            P_Moneda, P_SegmentoNegocio, P_RubroNIF, P_AgrupadorSAT, P_CveTipo, P_CveStatus, P_IdUsuario);
        SET P_Id = LAST_INSERT_ID();
    ELSE
        UPDATE centros_costos SET Nivel = P_Nivel, Codigo = P_Codigo, Nombre = P_Nombre, CveEfecto = P_CveEfecto,
            CveAfectable = P_CveAfectable, DigitoAgrupador = P_DigitoAgrupador, EdoFinanciero = P_EdoFinanciero,
            Moneda = P_Moneda, SegmentoNegocio = P_SegmentoNegocio, RubroNIF = P_RubroNIF,
            AgrupadorSAT = P_AgrupadorSAT, CveTipo = P_CveTipo, CveStatus = P_CveStatus, ModificadoPor = P_IdUsuario
        WHERE Id = P_Id;
        SET P_Id = (SELECT Id FROM centros_costos WHERE Id = P_Id);
    END IF;
END //

-- Métodos de pago

CREATE PROCEDURE MetodosPago_ObtenerPorId(P_Id INT UNSIGNED)
BEGIN
    SELECT * FROM metodos_pago WHERE Id = P_Id;
END //

-- Privilegios

CREATE PROCEDURE Privilegios_ValidarPermiso(P_IdPersonal INT UNSIGNED, P_Permiso VARCHAR(50))
BEGIN
    SELECT COUNT(*) FROM permisos_personal WHERE IdPersonal = P_IdPersonal AND Permiso = P_Permiso;
END //

DELIMITER ;
