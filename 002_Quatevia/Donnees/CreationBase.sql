-- The ISatisfaction database, created on first start by GestionBase.CreationBase.
-- The imported patients are kept in one table, PATIENTS_IMPORTES. The program's screens and
-- steps name these rows under other names (pt_trans, pt_episode, PATIENTS, Etab): each of those
-- is a view over PATIENTS_IMPORTES, and the updates pt_trans receives are passed on to it by an
-- INSTEAD OF trigger.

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

-- The export's quota (the exported patients) and its candidates (the ticked patients).
CREATE VIEW PATIENTS AS
SELECT NUM AS NoAdminSej, NOM_USAGE AS NOM, PRENOM, SEXE,
       substr(DATE_NAISSANCE, 1, 2) || '/' || substr(DATE_NAISSANCE, 3, 2) || '/' || substr(DATE_NAISSANCE, 5, 4) AS DATE_NAIS,
       NO_FINESS AS NUM_ETAB_REF, EXPORT
FROM PATIENTS_IMPORTES WHERE ACTIF = 1 AND (TRANSMIT = 0 OR EXPORT = 1);

-- The survey's questionnaires and the patients' survey data, keyed by NoAdminSej (the NUM of
-- PATIENTS_IMPORTES). The program reads them; their rows come from the survey.
CREATE TABLE Questionnaires (
    NoAdminSej INTEGER,
    NUM_ADMISSION TEXT,
    EligibleInd INTEGER,                   -- 0 and 12: not to be exported
    Error_code TEXT,
    familyname TEXT, firstname TEXT, patientid TEXT, ucd TEXT, employee TEXT,
    questionnaireversion TEXT, question_number TEXT, answer_value TEXT, question_text TEXT,
    answer_item TEXT, answer_text TEXT, answer_valeur TEXT, answer_id TEXT,
    idQuestionPrecedente TEXT, question_id TEXT, question TEXT, email TEXT, exporte TEXT,
    ghm TEXT, chemin TEXT, frame TEXT, datefin TEXT, svid767wf TEXT
);

CREATE TABLE InfosPatients (
    NoAdminSej INTEGER PRIMARY KEY,
    Sexe TEXT,
    Age INTEGER,
    DateNaissance TEXT,                    -- ddMMyyyy
    DateEntree TEXT,                       -- ddMMyyyy
    DateSortie TEXT,                       -- ddMMyyyy
    NoUF TEXT, NoUH TEXT, TelPortable TEXT, TelFixe TEXT, NomCarteVille TEXT,
    Champ1 TEXT, Champ2 TEXT, Champ3 TEXT, Champ4 TEXT,
    Champ5 TEXT, Champ6 TEXT, Champ7 TEXT, Champ8 TEXT,
    ErreurInt TEXT
);

CREATE VIEW Etab AS
SELECT NUM AS NoPatient, DATE_DERNIER_EXPORT AS DateDernierExport FROM PATIENTS_IMPORTES;

CREATE TRIGGER Etab_update INSTEAD OF UPDATE OF DateDernierExport ON Etab
BEGIN
    UPDATE PATIENTS_IMPORTES SET DATE_DERNIER_EXPORT = NEW.DateDernierExport WHERE NUM = OLD.NoPatient;
END;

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
