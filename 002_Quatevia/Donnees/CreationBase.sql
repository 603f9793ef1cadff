-- The ISatisfaction database, created on first start by GestionBase.CreationBase.
-- The imported patients are kept in one table, PATIENTS_IMPORTES. The program's screens and
-- steps name these rows under other names (pt_trans, PATIENTS, InfosPatients, Questionnaires,
-- Etab): each of those is a view over PATIENTS_IMPORTES, and the updates they receive are passed
-- on to it by INSTEAD OF triggers.

CREATE TABLE PATIENTS_IMPORTES (
    NUM INTEGER PRIMARY KEY AUTOINCREMENT,
    ACTIF INTEGER NOT NULL DEFAULT 1,      -- 0 once an older stay of the same IPP is set aside
    EXPORT INTEGER NOT NULL DEFAULT 0,     -- 1 once the patient is exported (transmitted)
    NO_FINESS TEXT,
    RAISON_SOCIALE TEXT,
    CIVILITE TEXT,
    NOM_USAGE TEXT,
    NOM_NAISSANCE TEXT,
    PRENOM TEXT,
    DATE_NAISSANCE TEXT,                   -- ddMMyyyy
    SEXE TEXT,
    NOM_USAGE_RESP TEXT,
    NOM_NAISSANCE_RESP TEXT,
    PRENOM_RESP TEXT,
    TEL_FIXE TEXT,
    TEL_PORT TEXT,
    ADRESSE1 TEXT,
    ADRESSE2 TEXT,
    CODE_POSTAL TEXT,
    VILLE TEXT,
    NO_RECUEIL TEXT,                       -- admission number
    NO_IPP TEXT,
    DATE_ENTREE TEXT,                      -- ddMMyyyy
    DATE_SORTIE TEXT,                      -- ddMMyyyy
    MODE_SORTIE TEXT,
    DERNIERE_UF TEXT,
    LIGNE_FIC INTEGER,                     -- line number in the patient file
    TRANSMIT INTEGER,                      -- selection: 0 ticked, 2 unticked, NULL never ticked
    ERREUR_INT TEXT,
    ERROR_CODE TEXT,
    DATE_DERNIER_EXPORT TEXT
);

-- The main window's grid.
CREATE VIEW pt_trans AS
SELECT NUM AS num, NUM AS epphId, TRANSMIT AS transmit, LIGNE_FIC AS no,
       NOM_USAGE AS nom, PRENOM AS prenom, DATE_NAISSANCE AS dateNaissance,
       DATE_ENTREE AS dateEntree, MODE_SORTIE AS modeSortie, DATE_SORTIE AS dateSortie,
       DERNIERE_UF AS UF_Presence, NO_RECUEIL AS idEpisode,
       NULL AS cmu, NULL AS cmu_1, NULL AS ghm, NULL AS depDay, NULL AS hospDay,
       NULL AS codeDms, DATE_ENTREE AS dtHosp, NULL AS codTvx
FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND EXPORT = 0;

CREATE TRIGGER pt_trans_update INSTEAD OF UPDATE OF transmit ON pt_trans
BEGIN
    UPDATE PATIENTS_IMPORTES SET TRANSMIT = NEW.transmit WHERE NUM = OLD.num;
END;

CREATE VIEW pt_episode AS
SELECT NUM AS num, CODE_POSTAL AS codGeo, DATE_SORTIE AS periode, NULL AS numghs
FROM PATIENTS_IMPORTES WHERE ACTIF = 1;

-- Reference tables the grid joins to; the program ships none of their rows.
CREATE TABLE period_unit (origin TEXT, move TEXT, period TEXT, venue TEXT);
CREATE TABLE ghs (num INTEGER, busines TEXT, ghm TEXT);
CREATE TABLE count_t3a_mode (num INTEGER);

-- The export's quota and candidates.
CREATE VIEW PATIENTS AS
SELECT NUM AS NoAdminSej, NOM_USAGE AS NOM, PRENOM, SEXE,
       substr(DATE_NAISSANCE, 1, 2) || '/' || substr(DATE_NAISSANCE, 3, 2) || '/' || substr(DATE_NAISSANCE, 5, 4) AS DATE_NAIS,
       NO_FINESS AS NUM_ETAB_REF, EXPORT
FROM PATIENTS_IMPORTES WHERE ACTIF = 1;

-- Eligible for export: ticked and not yet exported (1); unticked (12); otherwise 0.
CREATE VIEW Questionnaires AS
SELECT NUM AS NoAdminSej, NO_RECUEIL AS NUM_ADMISSION,
       CASE WHEN EXPORT = 1 THEN 0 WHEN TRANSMIT = 0 THEN 1 WHEN TRANSMIT = 2 THEN 12 ELSE 0 END AS EligibleInd,
       ERROR_CODE AS Error_code,
       NOM_USAGE AS familyname, PRENOM AS firstname, NO_IPP AS patientid, NULL AS ucd, NULL AS employee,
       NULL AS questionnaireversion, NULL AS question_number, NULL AS answer_value, NULL AS question_text,
       NULL AS answer_item, NULL AS answer_text, NULL AS answer_valeur, NULL AS answer_id,
       NULL AS idQuestionPrecedente, NULL AS question_id, NULL AS question, NULL AS email,
       EXPORT AS exporte, NULL AS ghm, NULL AS chemin, NULL AS frame, DATE_SORTIE AS datefin, NULL AS svid767wf
FROM PATIENTS_IMPORTES WHERE ACTIF = 1;

CREATE TRIGGER Questionnaires_update INSTEAD OF UPDATE OF Error_code ON Questionnaires
BEGIN
    UPDATE PATIENTS_IMPORTES SET ERROR_CODE = NEW.Error_code WHERE NUM = OLD.NoAdminSej;
END;

-- The lines of the export file.
CREATE VIEW InfosPatients AS
SELECT NUM AS NoAdminSej, SEXE AS Sexe, NULL AS Age, DATE_NAISSANCE AS DateNaissance,
       DATE_ENTREE AS DateEntree, DATE_SORTIE AS DateSortie, DERNIERE_UF AS NoUF, NULL AS NoUH,
       TEL_PORT AS TelPortable, TEL_FIXE AS TelFixe, VILLE AS NomCarteVille,
       NO_RECUEIL AS Champ1, NO_IPP AS Champ2, CIVILITE AS Champ3, NOM_USAGE AS Champ4,
       PRENOM AS Champ5, ADRESSE1 AS Champ6, ADRESSE2 AS Champ7, CODE_POSTAL AS Champ8,
       ERREUR_INT AS ErreurInt
FROM PATIENTS_IMPORTES;

CREATE TRIGGER InfosPatients_update INSTEAD OF UPDATE OF ErreurInt ON InfosPatients
BEGIN
    UPDATE PATIENTS_IMPORTES SET ERREUR_INT = NEW.ErreurInt WHERE NUM = OLD.NoAdminSej;
END;

CREATE VIEW Etab AS
SELECT NUM AS NoPatient, DATE_DERNIER_EXPORT AS DateDernierExport FROM PATIENTS_IMPORTES;

-- One row a completed export.
CREATE TABLE ExportSauv (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DateExport TEXT,                       -- dd MM yyyy HH:mm:ss
    NbPatients INTEGER,
    Finess TEXT,
    MotDePasse TEXT,
    DossFicInstitut TEXT
);

-- The export password, set once.
CREATE TABLE PARAMETRE (NUM INTEGER PRIMARY KEY, TYPE TEXT, MOT_DE_PASSE TEXT);
CREATE VIEW motdepasse AS SELECT MOT_DE_PASSE AS _value FROM PARAMETRE WHERE NUM = 1;

-- The survey periods: "1" to "4" hold "Du dd/MM/yyyy au dd/MM/yyyy"; the other rows hold the
-- texts of the main window's four period labels.
CREATE TABLE PERIODES (LIBELLE TEXT PRIMARY KEY, NUM TEXT);
INSERT INTO PERIODES (LIBELLE, NUM) VALUES
    ('1', 'Du 01/01/2026 au 31/03/2026'),
    ('2', 'Du 01/04/2026 au 30/06/2026'),
    ('3', 'Du 01/07/2026 au 30/09/2026'),
    ('4', 'Du 01/10/2026 au 31/12/2026'),
    ('PeriodeEnCours_Rouge', 'Période 1 : du 01/01/2026 au 31/03/2026'),
    ('PeriodeEnCours_Orange', 'Période 2 : du 01/04/2026 au 30/06/2026'),
    ('PeriodeEnCours_Vert', 'Période 3 : du 01/07/2026 au 30/09/2026'),
    ('PeriodeEnCours_Bleu', 'Période 4 : du 01/10/2026 au 31/12/2026'),
    ('Rouge', 'Période 1'),
    ('Orange', 'Période 2'),
    ('Vert', 'Période 3'),
    ('Bleu', 'Période 4');

-- PERIODEENC is the current period's number; RafraichissementInd the number of the last draw.
CREATE TABLE PARAMETRES (CLE TEXT PRIMARY KEY, VAL TEXT, RafraichissementInd INTEGER);
INSERT INTO PARAMETRES (CLE, VAL, RafraichissementInd) VALUES ('PERIODEENC', '1', NULL);
